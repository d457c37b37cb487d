// One short test for each job that planetScript offers, through the example's scene.
using System;
using System.IO;
using System.Linq;
using NCMB;
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact builds fresh games, and game.cs turns off parallel runs because the statics those
/// games reset are shared.
/// </summary>
public class jobsTests
{
    [Fact]
    public void launchStartsTheFirstTutorialWalkBehindTheLoadingScreen()
    {
        // Waiting only one second at launch keeps the loading text up; two more seconds clear it.
        game g = new game().launch(1);
        Assert.True(g.shows("text loadingText: よみこみちゅう"));
        g.run("wait 2");
        Assert.False(g.shows("text loadingText: よみこみちゅう"));
        Assert.Equal(1, PlayerPrefs.GetInt("LEVEL"));
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
        // A fresh launch starts the first tutorial walk near 300 seconds, and the range leaves
        // room for the seconds already run.
        Assert.InRange(PlayerPrefs.GetFloat("MAIN_DURATION"), 290, 300);
        Assert.Equal(Resources.Load<TextAsset>("testament/0").text, PlayerPrefs.GetString("WAIT_TESTAMENT"));
    }

    [Fact]
    public void weatherIsShownAndRefreshedEveryTenMinutes()
    {
        game g = new game().launch();
        Assert.True(g.shows("text weatherText: あめ"));
        g.run("weatherDetail");
        Assert.True(g.shows("text weatherDetailText: Ame / Rain"));
        g.run("wait 3");
        Assert.False(g.shows("text weatherDetailText: Ame / Rain"));
        // Launch waited 3 seconds and the detail 3 more, so 596 seconds have passed at the first
        // check and 611 at the second, on either side of the 600-second refresh that picks up
        // snowy.
        g.forecast(game.snowy);
        g.run("wait 590");
        Assert.True(g.shows("text weatherText: あめ"));
        g.run("wait 15");
        Assert.True(g.shows("text weatherText: ゆき"));
    }

    [Fact]
    public void offlineWeatherShowsItsErrorAndFallsBackToClear()
    {
        game g = new game();
        // This is set after construction, which makes the network reachable, and before launch, so
        // the first fetch fails.
        Application.internetReachability = NetworkReachability.NotReachable;
        g.launch();
        Assert.True(g.shows("text weatherErrorText: おふらいん"));
        Assert.True(g.shows("text weatherText: すもっぐ"));
    }

    [Fact]
    public void theWalkDrainsInRainAndStopsInSmog()
    {
        game g = new game().walking(1000).launch();
        g.run("firstButtonDown", "wait 1");
        Assert.True(g.shows("button boostButton"));
        // After about 11 seconds in rain the boost button is gone, and 9 to 15 of the 1000 walking
        // seconds are spent.
        g.run("wait 10");
        Assert.False(g.shows("button boostButton"));
        Assert.InRange(PlayerPrefs.GetFloat("MAIN_DURATION"), 985, 991);
        Assert.True(GameObject.FindWithTag("Tank").GetComponent<tankScript>().isWalk);

        // Clear weather saved as just fetched with code 0 is not refetched, so the walk stays at
        // exactly 1000 and the tank stands.
        g = new game(game.clear).walking(1000, weather: 0).launch();
        g.run("wait 10");
        Assert.Equal(1000, PlayerPrefs.GetFloat("MAIN_DURATION"));
        Assert.False(GameObject.FindWithTag("Tank").GetComponent<tankScript>().isWalk);
    }

    [Fact]
    public void attheEndOfEachWalkTheTankStopsAtNewDebris()
    {
        game g = new game().walking(3).pref("LEVEL", 0).pref("WAIT_TESTAMENT", "やあ").launch();
        for (int arrival = 0; arrival < 2; arrival++)
        {
            // The first walk lasts 3 seconds; 318 seconds cover the walk that starts after
            // dontPickButton.
            g.run(arrival == 0 ? "wait 15" : "wait 318");
            Assert.True(g.shows("button debrisButton"));
            Assert.True(g.shows("music: debrisBgm_B"));
            Assert.Equal(1, PlayerPrefs.GetInt("ISTANK"));
            Assert.InRange(GameObject.FindGameObjectsWithTag("Object").Single(o => o.name == "debris(Clone)").transform.localPosition.x, 3.5f, 4.5f);
            // Leaving the message unkept starts the next walk, so the loop checks a second
            // arrival.
            g.run("debrisButtonDown", "testamentButtonDown 0", "wait 2", "dontPickButton");
        }
    }

    [Fact]
    public void aDebrisMessageIsReadAndOffersTheChoice()
    {
        // walking(0) ends the walk at launch and launch(6) gives the tank time to arrive; the @
        // shows as a full-width space on the button and as " / " in the scenario.
        game g = new game().walking(0).pref("WAIT_TESTAMENT", "やあ@げんき").launch(6);
        g.run("debrisButtonDown", "wait 1");
        Assert.True(g.shows("text testamentButton0Label: やあ　げんき"));
        g.run("testamentButtonDown 0", "wait 1.5");
        Assert.False(g.shows("text pickText: もちかえりますか"));
        g.run("wait 1");
        Assert.True(g.shows("text scenarioText: やあ / げんき"));
        Assert.True(g.shows("text pickText: もちかえりますか"));
        g.run("scenarioEnd", "wait 2");
        Assert.False(g.shows("text scenarioText: やあ / げんき"));
    }

    [Fact]
    public void keepingAMessageStoresItAndStartsTheNextWalk()
    {
        game g = new game().walking(0).pref("LEVEL", 1).pref("WAIT_TESTAMENT", "いち&に").launch(6);
        // Button 1 holds に; keeping it while いち is unread brings up the unread notice.
        g.run("debrisButtonDown", "testamentButtonDown 1", "wait 2", "pickTrueButton");
        Assert.True(g.shows("text noReadText: よんでいない　ざんがい　が　あります"));
        // After going back, いち is read and kept. Each kept message is stored after an &, so
        // TESTAMENT becomes &いち, and COUNT and LEVEL each rise by one.
        g.run("noReadFalse", "testamentButtonDown 0", "wait 2", "pickTrueButton", "wait 1");
        Assert.Equal("&いち", PlayerPrefs.GetString("TESTAMENT"));
        Assert.Equal(1, PlayerPrefs.GetInt("COUNT"));
        Assert.Equal(2, PlayerPrefs.GetInt("LEVEL"));
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
        Assert.Equal(Resources.Load<TextAsset>("testament/1").text, PlayerPrefs.GetString("WAIT_TESTAMENT"));
    }

    [Fact]
    public void afterTheTutorialTheNextMessageComesFromTheStore()
    {
        // ISTANK 3 with a store present makes launch take the message numbered 0 and start a walk
        // of 1790 to 3600 seconds.
        game g = new game().walking(0).pref("ISTANK", 3).store((0, "みらい"), (1, "かこ")).launch();
        Assert.Equal("みらい", PlayerPrefs.GetString("WAIT_TESTAMENT"));
        Assert.InRange(PlayerPrefs.GetFloat("MAIN_DURATION"), 1790, 3600);
    }

    [Fact]
    public void keptMessagesAreListedAndRead()
    {
        game g = new game().walking(500).pref("TESTAMENT", "&あ&い").launch();
        g.run("tankButtonDown", "wait 1");
        Assert.True(g.shows("text getTestamentButton0Label: あ"));
        Assert.True(g.shows("text getTestamentButton1Label: い"));
        Assert.False(g.shows("button getTestamentButton2"));
        // The leading & gives two kept messages, so there is no third button. Press numbers count
        // from 1 while label names count from 0, so press 2 opens い, which is labelled
        // getTestamentButton1Label, and a kept message offers no choice to keep it.
        g.run("getTestamentButtonDown 2", "wait 2");
        Assert.True(g.shows("text scenarioText: い"));
        Assert.False(g.shows("text pickText: もちかえりますか"));
        g.run("scenarioEnd", "wait 2", "getTestamentBackButtonDown", "wait 1");
        Assert.False(g.shows("button getTestamentButton0"));
    }

    [Fact]
    public void theWalkAfterTheThirdStopBreaksTheTankAndARelaunchKeepsItBroken()
    {
        game g = new game().walking(0, count: 2).pref("WAIT_TESTAMENT", "a").launch(6);
        Application.internetReachability = NetworkReachability.NotReachable;
        g.run("debrisButtonDown", "testamentButtonDown 0", "wait 2", "pickTrueButton", "wait 5");
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
        // Holding left runs time 100 times faster, so 37 seconds held are about 3700 walk seconds,
        // enough for the walk to run out. It ends with the tank broken: ISTANK 2, the tank at
        // scale 0 and four BreakTank pieces.
        g.run("network on", "hold left", "wait 37", "release left", "wait 1");
        Assert.Equal(2, PlayerPrefs.GetInt("ISTANK"));
        Assert.True(g.shows("button tankDebrisButton"));
        Assert.Equal(new Vector3(0, 0, 0), (Vector3)GameObject.FindWithTag("Tank").transform.localScale);
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("BreakTank").Length);
        g.run("quit");
        g.launch(6);
        Assert.True(g.shows("button tankDebrisButton"));
        Assert.True(g.shows("music: break"));
    }

    [Fact]
    public void anUploadIsNumberedAboveTheHighestAndANewTankWalksIn()
    {
        // The store already holds numbers 0 and 4, so the upload gets number 5, one above the
        // highest, and carries the ID pref 42 as its id.
        game g = new game().walking(0).pref("ISTANK", 2).pref("COUNT", 3).pref("TESTAMENT", "&もらった").pref("ID", 42)
            .store((0, "a"), (4, "b")).launch(6);
        // The two typed lines are joined by @ and the kept message is appended after its &, giving
        // ありがとう@またね&もらった; 40 seconds let the new tank walk in.
        g.run("tankDebrisButtonDown", "wait 1", "key ありがとう", "newline", "key またね", "send", "wait 40");
        var saved = ((System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(NCMBSettings.storePath)))["testament"];
        // Relaxed escaping keeps the Japanese characters literal so that the string comparison can
        // match.
        Assert.Contains("{\"voice\":\"ありがとう@またね&もらった\",\"number\":5,\"id\":42}", System.Text.Json.JsonSerializer.Serialize(saved, new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        Assert.Equal(0, PlayerPrefs.GetInt("COUNT"));
        Assert.Equal("", PlayerPrefs.GetString("TESTAMENT"));
        Assert.Equal("", PlayerPrefs.GetString("IS_WRITING"));
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
        Assert.True(GameObject.FindWithTag("Tank").transform.localPosition.x > -4.39f);
        Assert.True(GameObject.FindWithTag("Tank").GetComponent<tankScript>().isWalk);
    }

    [Fact]
    public void timeAwayIsChargedToTheWalkAndTheNoticeIsScheduledThenCancelled()
    {
        game g = new game().walking(1000).launch();
        float before = PlayerPrefs.GetFloat("MAIN_DURATION");
        g.phone.command("away 100");
        // No notice is scheduled while the game runs; one appears only on pause.
        Assert.Empty(LocalNotification.scheduled);
        g.run("wait 3");
        // Rain charges time away one for one: 100 seconds away plus the waits take 100 to 104
        // seconds.
        Assert.InRange(before - PlayerPrefs.GetFloat("MAIN_DURATION"), 100, 104);
        Engine.pause(true);
        string notice = LocalNotification.scheduled.Single();
        Assert.Matches(" s: \\S+ / ざんがい　が　あります / ざんがい　が　あります$", notice);
        // The third space-separated field is the delay in seconds, about 1000 minus the 105 or so
        // seconds already spent.
        Assert.InRange(int.Parse(notice.Split(' ')[2]), 893, 897);
        Engine.pause(false);
        g.run("quit");
        // 200 seconds pass while the game is closed, and the relaunch charges them, leaving 690 to
        // 698 of the roughly 895 seconds left.
        Engine.clock = Engine.clock.AddSeconds(200);
        g.launch();
        Assert.InRange(PlayerPrefs.GetFloat("MAIN_DURATION"), 690, 698);
    }

    [Fact]
    public void everyThirdReturnShowsAnInterstitialUnlessAdsWereRemoved()
    {
        game g = new game().walking(1000).launch();
        g.run("away 5", "wait 3");
        // The counter reads 2 after the first return, 0 when the next return shows the ad, then 1;
        // the 30 seconds away are still charged one for one.
        Assert.Equal(2, PlayerPrefs.GetInt("ADS_COUNT"));
        g.run("away 5", "wait 3");
        Assert.Equal(0, PlayerPrefs.GetInt("ADS_COUNT"));
        float before = PlayerPrefs.GetFloat("MAIN_DURATION");
        g.run("away 30", "wait 3");
        Assert.Equal(1, PlayerPrefs.GetInt("ADS_COUNT"));
        Assert.InRange(before - PlayerPrefs.GetFloat("MAIN_DURATION"), 30, 34);

        g = new game().walking(1000).pref("NOADS", "<0>").launch();
        g.run("away 5", "wait 3", "away 5", "wait 3");
        Assert.Equal(0, PlayerPrefs.GetInt("ADS_COUNT"));
    }

    [Fact]
    public void boostGivesSixHundredSecondsThatDrainTheWalkTwiceAsFast()
    {
        game g = new game().walking(2000).launch();
        g.run("firstButtonDown", "boostWalkButtonDown", "wait 3.5");
        Assert.InRange(PlayerPrefs.GetFloat("BOOST_DURATION"), 598, 600);
        float before = PlayerPrefs.GetFloat("MAIN_DURATION");
        g.run("wait 10");
        // Ten seconds with boost take 19 to 21 walk seconds, twice the normal rate.
        Assert.InRange(before - PlayerPrefs.GetFloat("MAIN_DURATION"), 19, 21);
    }

    [Fact]
    public void theStoreAnswersUnpaidAndOnlyACompletedPurchaseRemovesTheAds()
    {
        game g = new game().walking(1000).launch();
        // The store answers unpaid, so the button stays enabled and NOADS stays empty until
        // testCompletePurchase marks index 1 as <1>.
        g.run("tankButtonDown", "purchaseTransitButtonDown", "purchaseButtonDown 1", "wait 1");
        Assert.True(g.shows("button purchaseButton1"));
        Assert.Equal("", PlayerPrefs.GetString("NOADS"));
        GameObject.FindWithTag("Purchaser").GetComponent<Purchaser>().testCompletePurchase(1);
        Assert.True(g.shows("button purchaseButton1 (disabled)"));
        Assert.Equal("<1>", PlayerPrefs.GetString("NOADS"));
        g.run("purchaseBackButtonDown", "wait 1");
        Assert.False(g.shows("button purchaseButton1 (disabled)"));
    }

    [Fact]
    public void shareWritesAScreenshotNoWiderThan1024AndSharesIt()
    {
        game g = new game().walking(1000).launch();
        UniAndroidPermission.granted.Add(AndroidPermission.WRITE_EXTERNAL_STORAGE);
        Screen.width = 1440;
        g.run("tweetButton", "wait 1");
        byte[] png = File.ReadAllBytes(Path.Combine(g.dir, "screenShot.png"));
        // Bytes 16 to 19 hold the big-endian PNG width from the IHDR chunk; a 1440-wide screen
        // gives 1008, under the 1024 limit.
        Assert.Equal(1008, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
        Assert.Equal(1, PlayerPrefs.GetInt("TWEET"));
        Screen.width = 1024;
        g.run("tweetButton", "wait 1");
        png = File.ReadAllBytes(Path.Combine(g.dir, "screenShot.png"));
        // A 1024-wide screen keeps its width; the two low bytes are enough to read it, since 1024
        // is below 65536.
        Assert.Equal(1024, (png[18] << 8) | png[19]);
    }

    [Fact]
    public void escapeOpensTheQuitDialogAndQuitSavesThePauseTime()
    {
        game g = new game().walking(0).launch(6);
        g.run("escape");
        Assert.True(g.shows("text quitText: おわりますか"));
        g.run("escape");
        Assert.False(g.shows("text quitText: おわりますか"));
        // Escape still opens the quit dialog while the debris screen is open.
        g.run("debrisButtonDown", "wait 2", "escape");
        Assert.True(g.shows("text quitText: おわりますか"));
        g.run("quitButtonFalse");
        Assert.False(g.shows("text quitText: おわりますか"));
        g.run("escape", "quitButtonTrue");
        Assert.True(Engine.quitting);
        // Quitting stores the current clock as PAUSE_TIME, and the next launch charges the time
        // away from that moment.
        Assert.Equal(Engine.clock.ToString(), PlayerPrefs.GetString("PAUSE_TIME"));
    }

    [Fact]
    public void debugKeysAndButtonsSpeedTimeCycleTheCounterAndFetchWeather()
    {
        game g = new game().walking(1000).launch();
        g.run("hold right");
        Assert.Equal(10, Time.timeScale);
        g.run("release right", "hold left");
        Assert.Equal(100, Time.timeScale);
        // After the release and three presses the time scale is 1, and the counter, which began
        // with rainy, reads 0.
        g.run("release left", "debugWether", "debugWether", "debugWether");
        Assert.Equal(1, Time.timeScale);
        Assert.True(g.shows("text debugWeatherText: 0"));
        g.forecast(game.snowy);
        // debugGetWeather fetches at once, so it picks up the snowy place without the ten-minute
        // wait.
        g.run("debugGetWeather");
        Assert.True(g.shows("text weatherText: ゆき"));
    }
}
