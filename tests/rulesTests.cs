// The rules that the jobs rest on: weather, time away, notices, messages, uploads, boost, the
// screenshot, permissions and the back key.
using System;
using System.IO;
using System.Linq;
using NCMB;
using UnityEngine;
using Xunit;

public class rulesTests
{
    /// <summary>
    /// Finds the one particle object with this name among the rain and snow particles and reads its
    /// constant emission rate; Single throws if the name matches none or several.
    /// </summary>
    private static float rate(string name) => GameObject.FindGameObjectsWithTag("RainParticle").Concat(GameObject.FindGameObjectsWithTag("SnowParticle"))
        .Single(o => o.name == name).GetComponent<ParticleSystem>().emission.rateOverTime.constant;

    [Theory]
    [InlineData(200, "0.0", "あめ", 100 / 3f)]
    [InlineData(211, null, "あめ", 100 / 3f)]
    [InlineData(771, "3.5", "あめ", 50f)]
    [InlineData(531, "50.0", "あめ", 600f)]
    [InlineData(600, null, "ゆき", 0f)]
    [InlineData(700, null, "すもっぐ", 0f)]
    public void weatherIdsMapToRainSnowOrClearAndRainVolumeSetsTheRates(int id, string rain, string label, float rainRate)
    {
        // The place at 0, 0 is the only one written, so it is nearest wherever the device is. A
        // missing rain and 0.0 both give the rate 100/3, 3.5 gives 50 and 50.0 gives 600.
        game g = new game("{\"name\":\"P\",\"lat\":0,\"lon\":0,\"id\":" + id + ",\"main\":\"M\"" + (rain == null ? "" : ",\"rain\":" + rain) + "}").launch(8);
        Assert.True(g.shows("text weatherText: " + label));
        // The rate is compared to two decimals, since 100/3 is not exact in float.
        Assert.Equal(rainRate, rate("rain"), 2);
        // Only the snow label turns the main snow on, at a rate of 29.
        Assert.Equal(label == "ゆき" ? 29 : 0, rate("mainSnow"));
    }

    [Fact]
    public void afterRainTurnsToSmogSeventyMinutesAfterTheLastRainAndTheTankStops()
    {
        game g = new game().walking(10000).launch();
        // A clear answer after a rainy walk shows あめあがり, and the tank keeps walking.
        g.forecast(game.clear);
        g.run("debugGetWeather", "wait 1");
        Assert.True(g.shows("text weatherText: あめあがり"));
        Assert.True(GameObject.FindWithTag("Tank").GetComponent<tankScript>().isWalk);
        // Seventy-one minutes later the same clear answer is past the seventy-minute mark. It
        // turns to smog, the tank stops and the first smog drifts toward larger x.
        Engine.clock = Engine.clock.AddMinutes(71);
        g.run("debugGetWeather", "wait 1");
        Assert.True(g.shows("text weatherText: すもっぐ"));
        Assert.False(GameObject.FindWithTag("Tank").GetComponent<tankScript>().isWalk);
        float smogX = g.phone.planet.smogs[0].transform.localPosition.x;
        g.run("wait 5");
        Assert.True(g.phone.planet.smogs[0].transform.localPosition.x > smogX);
    }

    [Fact]
    public void weatherUnderTenMinutesOldIsRestoredWithoutAFetch()
    {
        // Weather 2, saved as just fetched, is restored as snow although the server serves rain,
        // which shows that no fetch was made.
        game g = new game().walking(1000, weather: 2).launch(1);
        Assert.Equal(29, rate("mainSnow"));
        Assert.Equal(0, rate("rain"));
    }

    [Theory]
    [InlineData("off", "いちじょうほう　ふきょか")]
    [InlineData("failing", "いちじょうほう　えらー")]
    [InlineData("timeout", "いちじょうほう たいむあうと")]
    [InlineData("forecast", "てんき　じょうほう　えらー")]
    public void eachWeatherErrorShowsItsTextAndIsRetriedAfterThirtySeconds(string fault, string error)
    {
        game g = new game().walking(1000);
        g.launch();
        // An empty place makes the server answer 404; the other cases set the location state by
        // command.
        if (fault == "forecast")
        {
            g.forecast("");
        }
        else
        {
            g.run("location " + fault);
        }
        g.run("debugGetWeather", "wait 1");
        // Only a location that is turned off brings up the permission panel.
        Assert.Equal(fault == "off", g.screen.Contains("text permissionAlertPanelText: てんき　じょうほう"));
        g.run("wait 44");
        Assert.True(g.shows("text weatherErrorText: " + error));
        // While the error shows, the earlier rain gives way to あめあがり.
        Assert.True(g.shows("text weatherText: あめあがり"));
        g.forecast(game.rainy);
        // A working location and the rainy place again clear the error within 45 seconds, and no
        // screenshot is written along the way.
        g.run("location 35 139", "wait 45");
        Assert.True(g.shows("text weatherText: あめ"));
        Assert.DoesNotContain("weatherErrorText", g.screen);
        Assert.False(File.Exists(Path.Combine(g.dir, "screenShot.png")));
    }

    [Theory]
    [InlineData(0, game.clear, 100, 0, 0, 0)]
    [InlineData(1, game.rainy, 700, 0, 0, 700)]
    [InlineData(1, game.clear, 4300, 0, 0, 3600)]
    [InlineData(3, game.clear, 3100, 1200, 0, 3600)]
    [InlineData(1, game.rainy, 300, 0, 120, 420)]
    [InlineData(1, game.rainy, 300, 0, 600, 600)]
    public void timeAwayIsChargedByTheWeatherBeforeAndAfter(int weather, string place, int away, int rainStoppedBefore, int boost, int charge)
    {
        // boost is cast to float so that pref uses SetFloat. RAIN_STOP_TIME is set
        // rainStoppedBefore seconds before the clock, and launch(0) starts the absence at once.
        game g = new game(place).walking(10000, weather: weather).pref("BOOST_DURATION", (float)boost)
            .pref("RAIN_STOP_TIME", Engine.clock.AddSeconds(-rainStoppedBefore).ToString()).launch(0);
        g.run("away " + away, "wait 1");
        Assert.Equal(10000 - charge, PlayerPrefs.GetFloat("MAIN_DURATION"), 0);
    }

    [Fact]
    public void moreThanThirtySecondsAwayBringsNewSceneryAndAWalkThatRanOutStops()
    {
        game g = new game().walking(1000).launch();
        GameObject[] scenery = GameObject.FindGameObjectsWithTag("Object");
        // Thirty seconds away keep the scenery, and 31 seconds replace it.
        g.run("away 30", "wait 3");
        Assert.All(scenery, o => Assert.True(o != null));
        g.run("away 31", "wait 3");
        Assert.All(scenery, o => Assert.True(o == null));
        // 2000 seconds away outrun the 1000-second walk, so it ends at a stop with ISTANK 1.
        g.run("away 2000", "wait 3");
        Assert.Equal(1, PlayerPrefs.GetInt("ISTANK"));

        g = new game().walking(1000, count: 3).launch();
        // With COUNT 3 the same ending breaks the tank, so ISTANK becomes 2.
        g.run("away 2000", "wait 4");
        Assert.Equal(2, PlayerPrefs.GetInt("ISTANK"));
    }

    [Theory]
    [InlineData(1, 1001f, 600f, 0, 0, "500 s: \\S+ / ざんがい　が　あります")]
    [InlineData(1, 2001f, 600f, 3, 0, "1400 s: \\S+ / こわれました")]
    [InlineData(3, 301f, 0f, 0, 60, "300 s: \\S+ / ざんがい　が　あります")]
    [InlineData(3, 300f, 0f, 0, 4000, null)]
    [InlineData(0, 300f, 0f, 0, 0, null)]
    public void theNoticeComesWhenTheWalkWillEndCountingBoostTwiceAndNotInSmog(int weather, float main, float boost, int count, int rainStoppedBefore, string notice)
    {
        game g = new game(weather == 1 ? game.rainy : game.clear).walking(main, count, weather).pref("BOOST_DURATION", boost)
            .pref("RAIN_STOP_TIME", Engine.clock.AddSeconds(-rainStoppedBefore).ToString()).launch(0);
        Engine.pause(true);
        // The notice text after " in " starts with the delay; SingleOrDefault gives null when
        // nothing was scheduled.
        string scheduled = LocalNotification.scheduled.SingleOrDefault()?.Split(" in ")[1];
        if (notice == null) Assert.Null(scheduled);
        else Assert.Matches("^" + notice, scheduled);
    }

    [Fact]
    public void debrisMessagesAreSplitIntoAtMostFourButtonsLaidOutByCount()
    {
        game g = new game().walking(0).pref("WAIT_TESTAMENT", "a&b&c&d&e").launch(6);
        g.run("debrisButtonDown");
        Assert.Equal(new[] { "a", "b", "c", "d" }, g.phone.planet.testamentButtons.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));
        // With four messages, buttons 1 to 3 sit at heights 620, 560 and 620.
        Assert.Equal(new[] { 620f, 560f, 620f }, g.phone.planet.testamentButtons.Skip(1).Select(b => b.transform.localPosition.y));
        g.run("scenarioEnd", "wait 2");
        PlayerPrefs.SetString("WAIT_TESTAMENT", "a&b&c");
        g.run("debrisButtonDown");
        // With three messages, buttons 1 and 2 move to x -450 and 450, and button 3 is hidden at
        // scale 0.
        Assert.Equal(new[] { -450f, 450f }, g.phone.planet.testamentButtons.Skip(1).Take(2).Select(b => b.transform.localPosition.x));
        Assert.Equal(0, g.phone.planet.testamentButtons[3].transform.localScale.x);
    }

    [Fact]
    public void keptMessagesShowAtMostThreeAcrossAndVerticallyOnTheKeyboard()
    {
        game g = new game().walking(0).pref("ISTANK", 2).pref("COUNT", 3).pref("TESTAMENT", "&a&b&c&d").launch(6);
        g.run("tankButtonDown");
        // Of four kept messages only the first three show, at x -900, 0 and 900.
        Assert.Equal(new[] { -900f, 0f, 900f }, g.phone.planet.getTestamentButtons.Select(b => b.transform.localPosition.x));
        Assert.Equal(new[] { "a", "b", "c" }, g.phone.planet.getTestamentButtons.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));
        PlayerPrefs.SetString("TESTAMENT", "&a&b");
        g.run("getTestamentBackButtonDown", "wait 1", "tankDebrisButtonDown");
        // On the keyboard, two kept messages stack at y 350 and -350, and the third button is
        // hidden.
        Assert.Equal(new[] { 350f, -350f }, g.phone.planet.putTestamentButtons.Take(2).Select(b => b.transform.localPosition.y));
        Assert.Equal(0, g.phone.planet.putTestamentButtons[2].transform.localScale.x);
    }

    [Fact]
    public void leavingWithUnreadMessagesAsksFirstAndThenLeavesWithoutKeeping()
    {
        game g = new game().walking(0).pref("LEVEL", 1).pref("WAIT_TESTAMENT", "いち&に").launch(6);
        g.run("debrisButtonDown", "testamentButtonDown 0", "wait 2", "dontPickButton");
        // Leaving with に unread raises the unread alert; confirming leaves without keeping but
        // still counts the stop in COUNT.
        Assert.Equal(1, g.phone.planet.noReadAlertGroup.transform.localScale.x);
        g.run("noReadTrue", "wait 1");
        Assert.Equal(1, PlayerPrefs.GetInt("COUNT"));
        Assert.Equal("", PlayerPrefs.GetString("TESTAMENT"));
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
    }

    [Theory]
    [InlineData("", "", "")]
    [InlineData("offline", "おふらいん", "x")]
    [InlineData("error", "そうしん　えらー", "x")]
    public void anUploadThatCannotBeMadeLeavesTheKeyboardOpenAndTheStoreAsItWas(string fault, string error, string typed)
    {
        game g = new game().walking(0).pref("ISTANK", 2).pref("COUNT", 3).store((0, "a")).launch(6);
        string before = File.ReadAllText(NCMBSettings.storePath);
        if (fault == "offline") Application.internetReachability = NetworkReachability.NotReachable;
        if (fault == "error") File.WriteAllText(NCMBSettings.storePath, "not json");
        g.run("tankDebrisButtonDown", "wait 1", "key " + typed, "send", "wait 10");
        // An empty text gives no error text but keeps the keyboard open, as in the offline and
        // failing cases.
        Assert.Equal(error, g.phone.planet.sendErrorText.text);
        Assert.Equal(1, g.phone.keybord.transform.localScale.x);
        Assert.Equal(2, PlayerPrefs.GetInt("ISTANK"));
        // The error case rewrote the file itself, so only the other cases compare it.
        if (fault != "error") Assert.Equal(before, File.ReadAllText(NCMBSettings.storePath));
    }

    [Fact]
    public void theKeyboardKeepsItsDraftAcrossLaunches()
    {
        game g = new game().walking(0).pref("ISTANK", 2).pref("COUNT", 3).launch(6);
        g.run("tankDebrisButtonDown", "key あい", "newline", "key う", "delete");
        // The newline is saved as @ and delete removes う, leaving あい@, which shows as "あい / "
        // after the relaunch.
        Assert.Equal("あい@", PlayerPrefs.GetString("IS_WRITING"));
        g.run("quit");
        g.launch(6).run("tankDebrisButtonDown", "wait 1");
        Assert.True(g.shows("text draftText: あい / "));
    }

    [Theory]
    [InlineData(false, "ざんがい　じょうほう　えらー")]
    [InlineData(true, "ざんがい　じょうほう　たいむあうと")]
    public void aStoreThatFailsOrHangsShowsItsErrorAndTheNextLaunchRetries(bool hang, string error)
    {
        game g = new game().walking(0).pref("WAIT_TESTAMENT", "a").launch(6);
        // A malformed store makes the fetch fail, and a store that does not answer makes it time
        // out. Either way ISTANK is left at 3, and the next launch fetches b, which is numbered 0.
        File.WriteAllText(NCMBSettings.storePath, "[");
        NCMBSettings.answering = !hang;
        g.run("debrisButtonDown", "testamentButtonDown 0", "wait 2", "pickTrueButton", "wait 5");
        Assert.True(g.shows("text weatherErrorText: " + error));
        Assert.Equal(3, PlayerPrefs.GetInt("ISTANK"));
        NCMBSettings.answering = true;
        g.store((0, "b"), (1, "c")).launch();
        Assert.Equal("b", PlayerPrefs.GetString("WAIT_TESTAMENT"));
        Assert.Equal(0, PlayerPrefs.GetInt("ISTANK"));
    }

    [Fact]
    public void theBoostLabelCountsDownInMinutesAndSeconds()
    {
        // 126.4 seconds of boost are expected to read 02:05, with two-digit minutes and seconds,
        // after 3.5 seconds.
        game g = new game().walking(2000).pref("BOOST_DURATION", 126.4f).launch(0);
        g.run("wait 3.5");
        Assert.Equal("02:05", g.phone.planet.boostDurationLabel.text);
    }

    [Fact]
    public void shareAsksForStorageFirstAndOffersTheSettingsWhenItMayNotAsk()
    {
        game g = new game().walking(1000).launch();
        // Refusing storage shows the social-share permission panel and writes no screenshot. Once
        // asking is ruled out, sharing offers the settings panel instead, and shouldButton closes
        // it.
        UniAndroidPermission.userAllows = false;
        g.run("tweetButton", "wait 1");
        Assert.Contains("permissionAlertPanelText: そーしゃる", g.screen);
        g.run("wait 5");
        Assert.False(File.Exists(Path.Combine(g.dir, "screenShot.png")));
        g.run("permission never", "tweetButton");
        Assert.Contains("shouldPermissionAlertPanelText: そーしゃる", g.screen);
        g.run("shouldButton true");
        Assert.DoesNotContain("shouldPermissionAlertPanelText", g.screen);
    }

    [Theory]
    [InlineData(new[] { "debrisButtonDown", "testamentButtonDown 0" }, "scenarioText: a")]
    [InlineData(new[] { "tankButtonDown" }, "getTestamentButton0Label: a")]
    [InlineData(new[] { "tankButtonDown", "getTestamentButtonDown 1", "wait 2", "escape", "wait 2" }, "getTestamentButton0Label: a")]
    [InlineData(new[] { "tankButtonDown", "purchaseTransitButtonDown" }, "purchaseButton0")]
    [InlineData(new[] { "debrisButtonDown", "testamentButtonDown 0", "wait 2", "pickTrueButton" }, "noReadText")]
    public void escapeUndoesTheScreenThatIsOpen(string[] lines, string closed)
    {
        game g = new game().walking(0).pref("WAIT_TESTAMENT", "a&b").pref("TESTAMENT", "&a").launch(6);
        g.run(lines.Append("wait 2").ToArray());
        Assert.Contains(closed, g.screen);
        g.run("escape", "wait 2");
        Assert.DoesNotContain(closed, g.screen);
        Assert.DoesNotContain("quitText", g.screen);
    }
}
