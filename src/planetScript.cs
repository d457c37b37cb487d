/*
 * Runs a walking game scene driven by the weather. It restores progress from PlayerPrefs and then
 * keeps three coroutines going: one loads and restores the scene on each launch or resume, one
 * fetches the forecast for the device location every 10 minutes, and one counts the walk down
 * while the weather is anything but smog (isWeather 0). When the countdown ends the tank reaches
 * debris, whose texts come from local resources or the NCMB "testament" class. The player reads
 * them and may keep them; after three the tank breaks and the kept texts can be sent back. isTank,
 * isWeather and isReturn are shared by every path, and most changes are written straight to
 * PlayerPrefs so a restart resumes where it stopped.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.UI;
using NCMB;
using GoogleMobileAds.Api;
using SocialConnector;

/// <summary>
/// Persisted state works like this: isTank and isWeather are small state codes, mainDuration and
/// boostDuration are seconds, and the kept texts live in PlayerPrefs as one '&amp;'-joined string.
/// backNumber records which panel is open so the Escape key can close it.
/// </summary>
public class planetScript : publicAction {

    /// <summary>
    /// Cycled through 0, 1 and 2 by debugWether and shown in debugWeatherText; the weather code
    /// below does not read it.
    /// </summary>
    public int testWeather;
    private bool swt = true;
    private string testStr = string.Empty;
    [System.NonSerialized]
	public int level;
    [System.NonSerialized]
    public int testamentCount;
	/// <summary>
	/// Weather code: 0 smog, 1 rain, 2 snow, 3 after rain. The walk only counts down while it is
	/// not 0, and the debris buttons are disabled at 0.
	/// </summary>
	private int isWeather;
	/// <summary>
	/// Tank state: 0 means a walk is counting down, 1 stopped at debris, 2 broken, 3 a new walk is
	/// being prepared. 3 is also the default on a first launch.
	/// </summary>
	private int isTank;
	/// <summary>
	/// True while the loading overlay is up. weatherCycle and walkCycle idle while it is set,
	/// loadEffect loops until it clears, and tankBreakCoroutine quits when it sees it.
	/// </summary>
	private bool isReturn;
    /// <summary>
    /// Set during scripted sequences such as keeping a text or sending. While it is true, walkCycle
    /// neither starts nor stops the tank and clear() does not switch to smog.
    /// </summary>
    private bool isEvent;
    public int landObjSpriteNumber;
    public int backLandObjSpriteNumber;
    public int objectNumber;
    public int backObjectNumber;
    public int buildingNumber;
    /// <summary>
    /// True once any purchase is recorded under NOADS; it skips interstitials and grants the boost
    /// without a movie.
    /// </summary>
    private bool noads;

    public Sprite[] landObjSprites;
    public GameObject[] objPrefabs;
    public GameObject[] backObjPrefabs;
    public GameObject[] buildingPrefabs;
    public GameObject[] loadObjects;
	public AnimationCurve curve;
    public GameObject canvas;
	private tankScript tank;
    private keybordScript keybord;
    private AdfurikunMovieRewardUtility adfuri;
    //sound
    public AudioSource bgmPlayer;
    public AudioSource sePlayer;

    public Text testText;
    public Text debugWeatherText;
    public GameObject quitGroup;
    /// <summary>
    /// Which panel the Escape key closes: 0 none, 1 stored text list, 2 or 3 reader open (2 returns
    /// to the list), 4 purchase, 5 unread alert, 6 quit dialog. See backButtonDown.
    /// </summary>
    private int backNumber = 0;
    public GameObject firstButton;
    public GameObject tankButtonGroup;
    public Text weatherDetailText;
    public GameObject audioPlayerPrefabs;
    public Text weatherText;
    public Text weatherErrorText;
    /// <summary>
    /// Time of the last applied weather result. It is saved only when the fetch did not fail, and a
    /// reading less than 10 minutes old is reused instead of fetching.
    /// </summary>
    private DateTime weatherGetTime;
    /// <summary>
    /// When rain or snow was last seen before clearing; clear() turns after-rain into smog once
    /// more than 70 minutes have passed since it.
    /// </summary>
    private DateTime rainStopTime;
    /// <summary>
    /// Rain amount for the next three hours from the forecast, or 3 when rain is restored without
    /// fetching; rain emission is scaled by it.
    /// </summary>
    private double rainVolume;
    public SpriteRenderer[] smogs;
    /// <summary>
    /// Set by weatherError. It shortens weatherCycle's refetch delay to 30 seconds and keeps
    /// weatherSave from storing the fetch time.
    /// </summary>
    private bool isWeatherError = false;
    /// <summary>
    /// Lets weatherCycle wait until the fetch it started has finished.
    /// </summary>
    private bool isWeatherGet;

    //tenki
    public ParticleSystem[] rainParticles;
	string baseURL = "http://api.openweathermap.org/data/2.5/forecast";
	string apiKey = "YOUR_OPENWEATHERMAP_API_KEY";
	/// <summary>
	/// Overwritten by the device location, which every request waits for before it is built.
	/// </summary>
	float lat = 34.68639f;
	float lon = 135.52f;
    /// <summary>
    /// True until the first weather is applied; while true, the weather methods switch the music at
    /// once instead of fading it.
    /// </summary>
    private bool firstGetWeather = true;

    //walking
    private float mainDuration = 0f;
	/// <summary>
	/// Seconds of boost left; while it is positive, every second walked takes two seconds off
	/// mainDuration.
	/// </summary>
	public float boostDuration;
    private DateTime walkStartTime;
    private TimeSpan nextSpan;
    public GameObject debrisPrefab;
    private bool isBoost = false;
    private GameObject debris;
    /// <summary>
    /// Keeps debrisBgmLoop cross-fading; it is cleared when the player leaves the debris.
    /// </summary>
    private bool isDebrisLoop = false;
    public GameObject debrisButton;
    public GameObject breakTankPrefab;
    public GameObject tankDebrisButton;
    public GameObject testamentGroup;
    public GameObject[] testamentButtons;
    public GameObject debrisTestamentGroup;
    /// <summary>
    /// Texts on screen, split from an '&amp;'-joined string. When they come from WAIT_TESTAMENT,
    /// the index matches testamentButtons. When they come from the stored TESTAMENT string, element
    /// 0 is the empty text before the leading '&amp;'.
    /// </summary>
    private string[] testaments;
    /// <summary>
    /// Index of the text opened last; pickTrueButtonCoroutine stores testaments[testamentNumber].
    /// </summary>
    private int testamentNumber;
    public GameObject pickGroup;
    public GameObject skipButton;
    /// <summary>
    /// Holds the digit of every debris text opened so far, one character per open. allReadCheck
    /// searches it and the pick coroutines reset it.
    /// </summary>
    private string readNumber;
    public scenarioScript scenario;
    /// <summary>
    /// Records which choice raised the unread alert, so noReadTrue can carry on with it.
    /// </summary>
    private bool pickTrue;
    public GameObject noReadAlertGroup;
    public GameObject[] getTestamentButtons;
    public GameObject getTestamentGroup;
    public GameObject homePrefab;
    public GameObject[] putTestamentButtons;
    public Text sendErrorText;
    private Coroutine sendCoroutine;
    /// <summary>
    /// True during sendEvent; firstButtonDown ignores taps while it is set.
    /// </summary>
    private bool isSendEvent;
    public GameObject[] purchaseButtons;
    public GameObject boostGroup;
    public Text boostDurationLabel;
    public GameObject boostButton;
    /// <summary>
    /// Holds boostRewardEffect in its wait until the reward closes or a tap comes after one second.
    /// </summary>
    private bool isMovieReward;
    /// <summary>
    /// Marks that the next pause is caused by an ad, so a resume within 60 seconds does not rerun
    /// returnSetup.
    /// </summary>
    private bool isPauseAds;

    /// <summary>
    /// Base emission rates of the three rainParticles. rain() and weatherStartSetup scale each by
    /// rainVolume / 7, kept between a third of the base and six times the base.
    /// </summary>
    private double[] defaultRainValue = new double[] { 100, 5, 15 };
    /// <summary>
    /// Walk lengths in seconds for levels 0, 1 and 2 (5, 10 and 30 minutes); later levels draw a
    /// random length.
    /// </summary>
    private int[] tutorialSpans = new int[] { 300, 600, 1800 };

    //ads
    private InterstitialAd interstitial;
    /// <summary>
    /// True once an interstitial has been shown, so requestInterstitial destroys it before making a
    /// new one.
    /// </summary>
    private bool isInterstitialClose;
    /// <summary>
    /// returnSetup waits while this is true; the OnAdClosed handler or a tap after one second
    /// clears it.
    /// </summary>
    private bool isInterstitial;

    /// <summary>
    /// True while a permission alert panel is on screen.
    /// </summary>
    public bool isStop;
    /// <summary>
    /// The settings alert currently shown; shouldButton destroys it.
    /// </summary>
    GameObject shouldAlertPanel;

    public GameObject upCameraButton;

    /// <summary>
    /// When the app last paused or quit. returnWalkSetup charges the walk for the time since then,
    /// and restoration never lets it fall before weatherGetTime.
    /// </summary>
    private DateTime pauseTime;
    /// <summary>
    /// Set on pause so the resume branch runs only after a recorded pause.
    /// </summary>
    private bool pause;

    /// <summary>
    /// Order matters here. Scenery and saved state come first, and the tagged objects are looked up
    /// before returnSetup uses tank. returnSetup starts first because it sets isReturn before its
    /// first yield, so the other two coroutines already find it set and wait.
    /// </summary>
    void Start()
    {
        objectReload();
        restoration();
		tank = GameObject.FindWithTag("Tank").GetComponent<tankScript>();
        keybord = GameObject.FindWithTag("Keybord").GetComponent<keybordScript>();
        adfuri = GameObject.FindWithTag("Adfuri").GetComponent<AdfurikunMovieRewardUtility>();
        StartCoroutine(returnSetup(true));
        StartCoroutine(weatherCycle());
        StartCoroutine(walkCycle());
    }

   

    /// <summary>
    /// Writes txt as the whole content of '&lt;num&gt;.csv' relative to the working directory,
    /// replacing any earlier file.
    /// </summary>
    private void textSave(string txt,int num){
       StreamWriter sw = new StreamWriter(num + ".csv", false);

       sw.WriteLine(txt);
       sw.Flush();
       sw.Close();
   }

    
    /// <summary>
    /// Loads saved progress, each key falling back to a default when missing. ISTANK defaults to 3,
    /// so a first launch goes straight to newWalkStart in returnSetup.
    /// </summary>
    private void restoration()
    {
        level = PlayerPrefs.GetInt("LEVEL", 0);
        isWeather = PlayerPrefs.GetInt("IS_WEATHER", 0);
        weatherGetTime = DateTime.Parse(PlayerPrefs.GetString("WEATHER_GET_TIME", "2017/05/24 00:00:00"));
        pauseTime = DateTime.Parse(PlayerPrefs.GetString("PAUSE_TIME", "2017/05/24 00:00:00"));
        // Clamps pauseTime: if the app last paused before the last weather fetch, away time is
        // counted from the fetch instead.
        if ((pauseTime - weatherGetTime).TotalSeconds < 0)
        {
            pauseTime = weatherGetTime;
        }
        mainDuration = PlayerPrefs.GetFloat("MAIN_DURATION", 0);
        boostDuration = PlayerPrefs.GetFloat("BOOST_DURATION", 0);
        noads = PlayerPrefs.GetString("NOADS", string.Empty) != string.Empty;
        isTank = PlayerPrefs.GetInt("ISTANK", 3);
        testamentCount = PlayerPrefs.GetInt("COUNT", 0);
        // rainStopTime is only needed in the after-rain state, where clear() and the notification
        // code measure time since it.
        if(isWeather == 3)
        {
            rainStopTime = DateTime.Parse(PlayerPrefs.GetString("RAIN_STOP_TIME","2017/05/24 00:00:00"));
        }
        Debug.Log(isWeather);
    }

    /// <summary>
    /// Replaces the scenery. It destroys everything tagged Object and any debris, then places one
    /// random prefab from each of the three arrays at x = -8 + random(16f), keeping each prefab's
    /// own y.
    /// </summary>
    private void objectReload()
    {
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag("Object"))
        {
            Destroy(obj);
        }

        if(debris != null)
        {
            Destroy(debris);
        }

        objectNumber = UnityEngine.Random.Range(0, objPrefabs.Length);
        GameObject scenery = Instantiate(objPrefabs[objectNumber]);
        scenery.transform.localPosition = new Vector2(-8f + random(16f), scenery.transform.localPosition.y);

        backObjectNumber = UnityEngine.Random.Range(0, backObjPrefabs.Length);
        scenery = Instantiate(backObjPrefabs[backObjectNumber]);
        scenery.transform.localPosition = new Vector2(-8f + random(16f), scenery.transform.localPosition.y);

        buildingNumber = UnityEngine.Random.Range(0, buildingPrefabs.Length);
        scenery = Instantiate(buildingPrefabs[buildingNumber]);
        scenery.transform.localPosition = new Vector2(-8f + random(16f), scenery.transform.localPosition.y);
    }

    /// <summary>
    /// Escape goes to backButtonDown. Holding Right or Left sets Time.timeScale to 10 or 100. This
    /// also speeds up walkCycle, whose countdown uses Time.deltaTime, and the game-time waits in
    /// the coroutines; UnbiasedTime readings stay real.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            backButtonDown();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
        
            Time.timeScale = 10;
        }
        if (Input.GetKeyUp(KeyCode.RightArrow))
        {

            Time.timeScale = 1;
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {

            Time.timeScale = 100;
        }
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {

            Time.timeScale = 1;
        }

    }

    /// <summary>
    /// Returns the phase of the first touch, or Canceled when there is none, so callers comparing
    /// with Began see no tap.
    /// </summary>
    private TouchPhase touchPhase()
    {
        if(Input.touchCount > 0)
        {
            return Input.GetTouch(0).phase;
        }
        else
        {
            return TouchPhase.Canceled;
        }
    }

    /// <summary>
    /// Prepends, so the newest line appears on top.
    /// </summary>
    private  void testDebug(string txt){
        testStr = txt + "\n" + testStr;
        testText.text = testStr;
    }

    public void debugWether()
    {
        testWeather += 1;
        if(3 <= testWeather)
        {
            testWeather = 0;
        }
        debugWeatherText.text = testWeather.ToString();
    }

    public void debugGetWeather()
    {
        StartCoroutine(weatherGet());
    }


    /// <summary>
    /// Acts on backNumber: 0 opens the quit dialog and sets 6, 1 leaves the stored list, 2 and 3
    /// close the reader, 4 leaves purchases, 5 dismisses the unread alert, and 6 closes the quit
    /// dialog.
    /// </summary>
    private void backButtonDown()
    {
        switch (backNumber)
        {
            case 0:
                backNumber = 6;
                quitGroup.transform.localScale = Vector2.one;
                break;
            case 1:
                StartCoroutine(getTestamentBackButtonDownCoroutine());
                break;
            case 2:
                scenarioEnd();
                break;
            case 3:
                scenarioEnd();
                break;
            case 4:
                purchaseBackButtonDown();
                break;
            case 5:
                noReadFalse();
                break;
            case 6:
                quitButtonFalse();
                break;
        }
    }

    public void quitButtonTrue()
    {
        Application.Quit();
    }


    public void quitButtonFalse()
    {
        quitGroup.transform.localScale = Vector2.zero;
        backNumber = 0;
    }

    /// <summary>
    /// Shows the tank buttons only when a walk is under way (isTank 0) or the weather is smog, and
    /// never during sendEvent. In smog the boost group is hidden. Otherwise the boost button
    /// appears when the tank is not already boosting and either a reward movie is ready or ads are
    /// off.
    /// </summary>
    public void firstButtonDown()
    {
        if (isSendEvent)
        {
            return;
        }
        if (isTank == 0 || isWeather == 0)
        {
            if(isWeather == 0)
            {
                boostGroup.transform.localScale = Vector2.zero;
            }
            else
            {
                boostGroup.transform.localScale = Vector2.one;
                if (!isBoost)
                {
                    if (adfuri.isPreparedMovieReward() || noads)
                    {
                        boostButton.transform.localScale = Vector2.one;
                    }
                    else
                    {
                        boostButton.transform.localScale = Vector2.zero;
                    }
                }
            }


            firstButton.transform.localScale = Vector2.zero;
            fade(tankButtonGroup, 0f, 1f, 0.5f, false, curve);
            StartCoroutine(tankButtonKeep());
        }
    }

    /// <summary>
    /// Keeps the tank buttons up until three seconds pass without a tap or click. Each tap resets
    /// the timer; after that the group fades out and the first button returns.
    /// </summary>
    private IEnumerator tankButtonKeep()
    {
        float time = 0f;

        while (time < 3f)
        {
            time += Time.deltaTime;
            if (Input.GetMouseButtonDown(0) || touchPhase() == TouchPhase.Began)
            {
                time = 0f;
            }

            yield return 0;
        }
        yield return fade(tankButtonGroup, 1f, 0f, 0.5f, false, curve);
        firstButton.transform.localScale = Vector2.one;
    }

    /// <summary>
    /// Runs on launch (start true) and on each resume. It shows the loading overlay, counts toward
    /// an interstitial, restores or fetches weather, and brings the walk up to date. At launch it
    /// also rebuilds stopped scenes. It keeps the overlay for at least two seconds, shows a loaded
    /// ad, then hides the overlay.
    /// </summary>
    private IEnumerator returnSetup(bool start = false)
    {
        isReturn = true;
        Debug.Log(mainDuration);
        loadObjects[0].transform.localScale = Vector2.one;
        StartCoroutine(loadEffect());

        // adsCount goes up on every return, and an ad is requested from the third return on; the
        // count resets only when an ad is shown. Example: counts 1 and 2 are saved, and the third
        // return requests an ad. If that ad loads within three seconds it shows and 0 is saved.
        int adsCount = 0;
        if (!noads)
        {
            adsCount = PlayerPrefs.GetInt("ADS_COUNT", 0);
            adsCount++;
            if(3 <= adsCount)
            {
                requestInterstitial();
            }
        }

        float returnStartTime = Time.time;

        bool playing = false;
        if (bgmPlayer.isPlaying)
        {
            playing = true;
            bgmPlayer.Pause();
        }

        // A reading under 10 minutes old is applied without the network. Otherwise it is fetched
        // here, except during a walk, where returnWalkSetup fetches it itself so it can compare
        // the old and new weather.
        if((UnbiasedTime.Instance.Now() - weatherGetTime).TotalMinutes < 10)
        {
            weatherStartSetup();
        }
        else if(isTank != 0)
        {
            yield return StartCoroutine(weatherGet());
        }

        if(isTank == 0)
        {
            yield return StartCoroutine(returnWalkSetup());
        }

		// 3 means newWalkStart did not finish earlier, or this is a first launch, so it runs
		// again.
		if (isTank == 3)
		{
			yield return StartCoroutine(newWalkStart());
		}
        // Only at launch. The poses of a tank stopped at debris (1) or broken (2) are not saved,
        // so they are rebuilt here. State 1 also restarts the debris music through debrisStop, and
        // state 2 replays theEnd.
        if (start)
        {
            if (isTank == 1)
            {
                tank.walkStop();
                rotateTo(tank.legsF[0], 0, 0);
                moveTo(tank.legsF[0], 0, 0, 0);
                moveTo(tank.legsB[1], 0, 0, 0);
                moveTo(tank.legsF[1], 0, 0, 0);
                rotateTo(tank.legsF[1], 0, 0);
                moveTo(tank.legsB[0], 0, 0, 0);
                if(debris == null)
                {
                    debris = Instantiate(debrisPrefab);
                }
                moveTo(debris, 3.8f, debris.transform.localPosition.y, 0);
                debrisStop();
            }
            else if(isTank == 2)
            {
                tank.walkStop();
                rotateTo(tank.legsF[0], 0, 0f);
                moveTo(tank.legsF[0], -1.0f, 0f, 0f);
                moveTo(tank.legsB[1], -0.6f, 0, 0);


                moveTo(tank.legsF[1], 1.3f + random(0.1f), 0.3f + random(0.1f), 0f);
                rotateTo(tank.legsF[1], 15f + random(2f), 0f, curve);

                moveTo(tank.legsB[0], 1.3f + random(0.1f), -0.1f, 0f);
                moveTo(tank.gameObject, 0, tank.transform.localPosition.y, 0);
                theEnd();
            }
            else if(isTank == 4)
            {
                yield return StartCoroutine(newWalkStart());
            }
        }

        // Keeps the overlay up for at least two seconds after returnSetup began.
        while(Time.time - returnStartTime < 2)
        {
            yield return 0;
        }

        float time = 0f;
        if (!noads)
        {
            if (3 <= adsCount && Application.internetReachability != NetworkReachability.NotReachable)
            {
                // Waits up to three seconds for the requested ad to load.
                while (!interstitial.IsLoaded())
                {
                    time += Time.deltaTime;
                    if (3 < time)
                    {
                        break;
                    }
                    yield return 0;
                }


                if (interstitial.IsLoaded())
                {
                    adsCount = 0;
                    isPauseAds = true;
                    isInterstitial = true;
                    isInterstitialClose = true;
                    interstitial.Show();
                    Debug.Log("oh! interstitial!!!!!!");
                }
            }


            PlayerPrefs.SetInt("ADS_COUNT", adsCount);
            PlayerPrefs.Save();
        }

        time = 0f;
        // Waits for the ad to close; after one second a tap also ends the wait.
        while (isInterstitial)
        {
            time += Time.deltaTime;
            if (1 < time)
            {
                if (Input.GetMouseButtonDown(0) || touchPhase() == TouchPhase.Began)
                {
                    isInterstitial = false;
                }
            }
            yield return 0;
        }
        loadObjects[0].transform.localScale = Vector2.zero;
        isReturn = false;
        fadeAudio(sePlayer, 1f, 0f, 0.3f);
        if(playing)
        {
            bgmPlayer.UnPause();
        }
    }

    /// <summary>
    /// Charges mainDuration for the time since pauseTime and, when the walk is over, sets up its
    /// end scene. Time only counts while it was not smog. With fresh weather the whole away time
    /// counts unless it is smog. Otherwise the weather is fetched and the old weather (thisWeather)
    /// decides what counts.
    /// </summary>
    private IEnumerator returnWalkSetup()
    {
        int thisWeather = isWeather;
        Debug.Log("weather" + isWeather);
        float pauseDuration = (float)(UnbiasedTime.Instance.Now() - pauseTime).TotalSeconds;
        float startDuration = mainDuration;
        // After more than 30 seconds away, the scenery is replaced.
        if (30 < pauseDuration)
        {
            objectReload();
        }
        if((UnbiasedTime.Instance.Now() - weatherGetTime).TotalMinutes < 10)
        {
            if (isWeather != 0)
            {
                mainDuration -= pauseDuration;
            }
        }
        else
        {
            yield return StartCoroutine(weatherGet());
            // Nothing is charged when the old weather was smog.
            if(thisWeather == 1 || thisWeather == 2)
            {
                // If it was rain or snow before and smog now, a fixed 3600 seconds is charged.
                if(isWeather == 0)
                {
                    mainDuration -= 3600f;
                }
                else
                {
                    mainDuration -= pauseDuration;
                }
            }
            else if(thisWeather == 3)
            {
                // If it was after rain before and smog now, this charges 4800 seconds minus the
                // time from the rain stopping to the pause. Example: pausing 1800 seconds after
                // the rain stopped charges 3000 seconds.
                if(isWeather == 0)
                {
                    mainDuration -= (4800f - (float)(pauseTime - rainStopTime).TotalSeconds);
                }
                else
                {
                    mainDuration -= pauseDuration;
                }
            }
        }

        // Boost time counts twice for the seconds walked away (none in smog), but only up to the
        // boost left. Example: 300 s walked with 120 s of boost charges 120 more and empties the
        // boost; with 600 s of boost it charges 300 more and leaves 300.
        float walkDuration = startDuration - mainDuration;
        if (boostDuration < walkDuration)
        {
            mainDuration -= boostDuration;
            boostDuration = 0f;
        }
        else
        {
            mainDuration -= walkDuration;
            boostDuration -= walkDuration;
        }
        Debug.Log(mainDuration);
        PlayerPrefs.SetFloat("MAIN_DURATION", mainDuration);
        PlayerPrefs.Save();
        // A walk used up while away ends here at once. With fewer than three texts, the tank is
        // posed stopped with debris at x 3.8 and debrisStop sets isTank 1. Otherwise it is posed
        // broken and theEnd sets isTank 2.
        if (mainDuration <= 0)
        {
            if (testamentCount < 3)
            {
                tank.walkStop();
                moveTo(tank.gameObject, -4.38f, tank.transform.localPosition.y, 0);
                rotateTo(tank.legsF[0], 0, 0);
                moveTo(tank.legsF[0], 0, 0, 0);
                moveTo(tank.legsB[1], 0, 0, 0);
                moveTo(tank.legsF[1], 0, 0, 0);
                rotateTo(tank.legsF[1], 0, 0);
                moveTo(tank.legsB[0], 0, 0, 0);
                if(debris != null)
                {
                    Destroy(debris);
                }
                debris = Instantiate(debrisPrefab);
                moveTo(debris, 3.8f, debris.transform.localPosition.y, 0);
                debrisStop();
            }
            else
            {
                tank.walkStop();
                rotateTo(tank.legsF[0], 0, 0f);
               moveTo(tank.legsF[0], -1.0f, 0f, 0f);
                moveTo(tank.legsB[1], -0.6f, 0, 0);


                moveTo(tank.legsF[1], 1.3f + random(0.1f), 0.3f + random(0.1f), 0f);
                rotateTo(tank.legsF[1], 15f + random(2f), 0f, curve);

                moveTo(tank.legsB[0], 1.3f + random(0.1f), -0.1f, 0f);
                moveTo(tank.gameObject, 0, tank.transform.localPosition.y, 0);
                theEnd();
                Debug.Log("break");
            }
        }
    }

    /// <summary>
    /// Spins two loading images and plays one noise clip per round until isReturn clears. Adding 1
    /// to 3 modulo 4 never repeats the last clip: from 2 the next can be 3, 0 or 1. Each round
    /// lasts the one-second rotation of loadObjects[2].
    /// </summary>
    private IEnumerator loadEffect()
    {
        int noiseNumber = UnityEngine.Random.Range(0, 4);

        while (isReturn)
        {
            noiseNumber = (noiseNumber + UnityEngine.Random.Range(1, 4)) % 4;
            sePlayer.clip = loadClip("loadNoise/" + noiseNumber);
            sePlayer.Play();
            rotateTo(loadObjects[1], random(360f), 1, curve);
            yield return rotateTo(loadObjects[2], random(360f), 1, curve);
        }
    }
    public void weatherDetail()
    {
        StartCoroutine(weatherDetailCoroutine());
    }

    /// <summary>
    /// Swaps the weather label for the city and condition text for two seconds.
    /// </summary>
    private IEnumerator weatherDetailCoroutine()
    {
        scaleTo(weatherText.gameObject, 0, 0, 0);
        scaleTo(weatherDetailText.gameObject, 1, 1, 0);

        yield return new WaitForSeconds(2f);

        scaleTo(weatherText.gameObject, 1, 1, 0);
        scaleTo(weatherDetailText.gameObject, 0, 0, 0);
    }


    /// <summary>
    /// Each call makes a new audio object; debrisBgmLoop destroys the ones it makes.
    /// </summary>
    private AudioSource getAudioPlayer()
    {
        return Instantiate(audioPlayerPrefabs).GetComponent<AudioSource>();
    }

    private AudioClip loadClip(string path)
    {
        return Resources.Load<AudioClip>("Audio/" + path);
    }

    /// <summary>
    /// Loops forever. It waits out the loading overlay, fetches, and waits for the fetch to end.
    /// Then it checks once a second until the reading is older than 10 minutes, or 30 seconds after
    /// an error. An error still refreshes weatherGetTime in memory through clear(), and the 30
    /// seconds count from that.
    /// </summary>
    private IEnumerator weatherCycle()
    {
        var wait = new WaitForSeconds(1);
        while (true)
        {
            while (isReturn)
            {
                yield return 0;
            }

            // Set before StartCoroutine; weatherGet clears it one frame after success, and
            // weatherError clears it on an early exit.
            isWeatherGet = true;
            StartCoroutine(weatherGet());
            Debug.Log("get!");

            while (isWeatherGet)
            {
                yield return 0;
            }

            while (true)
            {
                yield return wait;

                TimeSpan weatherSpan = UnbiasedTime.Instance.Now() - weatherGetTime;
                if (weatherSpan.TotalMinutes > (isWeatherError ? 0.5 : 10))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies a rain reading. On a change from another weather, or on the first reading, it fades
    /// out smog or snow, drops every rain emission to zero so the fade below starts from nothing,
    /// and switches the music. The switch is instant the first time and faded otherwise. Repeated
    /// rain only moves the emission to the new volume.
    /// </summary>
    private void rain()
    {
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag("RainParticle"))
        {
            ParticleSystem par = obj.GetComponent<ParticleSystem>();
            par.Play();
        }

        if (isWeather != 1 || firstGetWeather)
        {
            Debug.Log("aaa");
            if (!firstGetWeather)
            {
                if (isWeather == 0)
                {
                    particleGroupStop("ClearParticle", 10f);
                }
                else if (isWeather == 2)
                {
                    particleGroupStop("SnowParticle", 5f);
                }
            }

            foreach (ParticleSystem par in rainParticles)
            {
                ParticleSystem.EmissionModule emission = par.emission;
                emission.rateOverTime = 0;
            }

            if (firstGetWeather)
            {
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("artificialRain");
                    bgmPlayer.Play();
                }
            }
            else
            {

                if (isTank == 0 || isTank == 3)
                {
                    fadeAudio(bgmPlayer, 1f, 0f, 3f, loadClip("artificialRain"));
                }
            }
            firstGetWeather = false;
        }


        // Each rate is base * rainVolume / 7, clamped between base / 3 and base * 6. Example with
        // base 100: volume 3 gives 42.9, volume 0 gives 33.3, and volume 50 gives 714, which is
        // clamped to 600.
        for (int i = 0; i < defaultRainValue.Length; i++)
        {
            double r = defaultRainValue[i] * rainVolume / 7;

            r = defaultRainValue[i] * 6 < r ? defaultRainValue[i] * 6 : r;
            r = r < defaultRainValue[i] / 3 ? defaultRainValue[i] / 3 : r;

            StartCoroutine(particleFadeEmission(rainParticles[i], (float)r, 5));
        }

        isWeather = 1;
        weatherGetTime = UnbiasedTime.Instance.Now();
        weatherText.text = "あめ";
        weatherSave();
    }

    /// <summary>
    /// Applies a clear reading, and runs on every fetch error too. Rain or snow first becomes
    /// after-rain (3), with rainStopTime set to the last rain reading. After-rain becomes smog once
    /// more than 70 minutes have passed since then, with effects cut in one second. Example: rain
    /// read at 10:00 stays 3 through later clear readings until one after 11:10.
    /// </summary>
    private void clear()
    {
        bool longAfterRain = false;
        // Only the first clear after rain or snow moves rainStopTime; later clear readings leave
        // it alone.
        if(isWeather == 1 || isWeather == 2)
        {
            rainStopTime = weatherGetTime;
            PlayerPrefs.SetString("RAIN_STOP_TIME", rainStopTime.ToString());
        }
        weatherGetTime = UnbiasedTime.Instance.Now();

        float fadeDuration = 5;
        if (isWeather != 0)
        {
            TimeSpan rainSpan = weatherGetTime - rainStopTime;
            if(70 < rainSpan.TotalMinutes)
            {
                longAfterRain = true;
                fadeDuration = 1;
            }
            Debug.Log("雨上がりから:" + rainSpan.TotalMinutes);
            if (isWeather == 1)
            {
                particleGroupStop("RainParticle", fadeDuration);
            }
            else if(isWeather == 2)
            {
                particleGroupStop("SnowParticle", fadeDuration);
            }
            isWeather = 3;
        }

        // The first reading already in after-rain starts the rain music directly.
        if (isWeather == 3 && firstGetWeather)
        {
            if (isTank == 0 || isTank == 3)
            {
                bgmPlayer.clip = loadClip("artificialRain");
                bgmPlayer.Play();
            }
            firstGetWeather = false;
        }

        // Smog starts when after-rain has run long or the first reading is already smog. During an
        // event none of this runs, so a long after-rain stays 3 until a later reading.
        if (longAfterRain || (isWeather == 0 && firstGetWeather))
        {
            if (!isEvent)
            {
                

                if (firstGetWeather)
                {
                    StartCoroutine(smogFade(true, 0f));
                    if (isTank == 0 || isTank == 3)
                    {
                        bgmPlayer.clip = loadClip("smog");
                        bgmPlayer.Play();
                    }
                }
                else
                {
                    StartCoroutine(smogFade(true,10f));
                    if (isTank == 0 || isTank == 3)
                    {
                        fadeAudio(bgmPlayer, 1f, 0f, 3f, loadClip("smog"));
                    }
                }

                firstGetWeather = false;
                isWeather = 0;
            }
        }


        // At this point isWeather is 0 or 3, so only two labels are needed.
        weatherText.text = isWeather == 0 ? "すもっぐ" : "あめあがり";
        weatherSave();
    }

    /// <summary>
    /// Applies a snow reading, mirroring rain(). On a change or first reading, the previous effect
    /// fades out, snow emission is zeroed and the music switches. Then each snow system fades in
    /// over five seconds: 29 for the one named mainSnow and 2 for the rest.
    /// </summary>
    private void snow()
    {
        GameObject[] snow = GameObject.FindGameObjectsWithTag("SnowParticle");
        foreach (GameObject obj in snow)
        {
            ParticleSystem par = obj.GetComponent<ParticleSystem>();
            par.Play();
        }

        if (isWeather != 2 || firstGetWeather)
        {
            if (!firstGetWeather)
            {
                if (isWeather == 0)
                {
                    particleGroupStop("ClearParticle", 10f);
                }
                else if (isWeather == 1)
                {
                    particleGroupStop("RainParticle", 5f);
                }
            }

            foreach (GameObject s in snow)
            {
                ParticleSystem par = s.GetComponent<ParticleSystem>();
                ParticleSystem.EmissionModule emission = par.emission;
                emission.rateOverTime = 0;
            }


            if (firstGetWeather)
            {
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("artificialRain");
                    bgmPlayer.Play();
                }
            }
            else
            {
                if (isTank == 0 || isTank == 3)
                {
                    fadeAudio(bgmPlayer, 1f, 0f, 3f, loadClip("artificialRain"));
                }
            }
            firstGetWeather = false;
        }


        foreach (GameObject s in snow)
        {
            float rate = s.name == "mainSnow" ? 29 : 2;
            StartCoroutine(particleFadeEmission(s.GetComponent<ParticleSystem>(), rate, 5));
        }

        weatherText.text = "ゆき";

        isWeather = 2;
        weatherGetTime = UnbiasedTime.Instance.Now();
        weatherSave();
    }

    /// <summary>
    /// Debris buttons work only outside smog. The fetch time is not stored after an error, so a
    /// restart still sees the old time and fetches again.
    /// </summary>
    private void weatherSave()
    {
        debrisButton.GetComponent<Button>().interactable = isWeather != 0;
        tankDebrisButton.GetComponent<Button>().interactable = isWeather != 0;
        PlayerPrefs.SetInt("IS_WEATHER", isWeather);
        if (!isWeatherError)
        {
            PlayerPrefs.SetString("WEATHER_GET_TIME", weatherGetTime.ToString());
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Restores the saved weather without fetching. Effects jump to full at once (duration 0), and
    /// Simulate prewarms the particles so they are already on screen. Rain uses a fixed volume of
    /// 3, giving rates 42.9, 2.1 and 6.4. After-rain (the default case) only starts the music.
    /// </summary>
    private void weatherStartSetup()
    {
        switch (isWeather)
        {
            case 0:
                StartCoroutine(smogFade(true, 0f));
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("smog");
                    bgmPlayer.Play();
                }
                break;
            case (1):
                rainVolume = 3;
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("artificialRain");
                    bgmPlayer.Play();
                }

                for (int i = 0; i < defaultRainValue.Length; i++)
                {
                    double r = defaultRainValue[i] * rainVolume / 7;

                    r = defaultRainValue[i] * 6 < r ? defaultRainValue[i] * 6 : r;
                    r = r < defaultRainValue[i] / 3 ? defaultRainValue[i] / 3 : r;
                    StartCoroutine(particleFadeEmission(rainParticles[i], (float)r, 0));
                    rainParticles[i].Simulate(16);
                    rainParticles[i].Play();
                }
                break;
            case (2):
                GameObject[] snow = GameObject.FindGameObjectsWithTag("SnowParticle");
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("artificialRain");
                    bgmPlayer.Play();
                }

                foreach (GameObject s in snow)
                {
                    float rate = s.name == "mainSnow" ? 29 : 2;
                    ParticleSystem par = s.GetComponent<ParticleSystem>();
                    StartCoroutine(particleFadeEmission(par, rate, 0));
                    par.Simulate(18);
                    par.Play();
                }
                break;
            default:
                if (isTank == 0 || isTank == 3)
                {
                    bgmPlayer.clip = loadClip("artificialRain");
                    bgmPlayer.Play();
                }
                break;
        }
        debrisButton.GetComponent<Button>().interactable = isWeather != 0;
        tankDebrisButton.GetComponent<Button>().interactable = isWeather != 0;
        firstGetWeather = false;
    }

    /// <summary>
    /// Smog is a pair of sprites faded by smogFade. Every other tag fades its particle emission to
    /// zero over the duration and then stops.
    /// </summary>
    private void particleGroupStop(string tagName, float duration)
    {
        if(tagName == "ClearParticle")
        {
            StartCoroutine(smogFade(false, duration));
        }
        else
        {
            foreach (GameObject obj in GameObject.FindGameObjectsWithTag(tagName))
            {
                ParticleSystem par = obj.GetComponent<ParticleSystem>();
                StartCoroutine(particleFadeEmission(par, 0, duration, true));
            }
        }
    }

    /// <summary>
    /// Fades both smog sprites from their current alpha, so a fade started midway continues from
    /// there. fogScript movement is switched on before fading in and off only after fading out. The
    /// wait is on the second sprite, which has the same duration as the first.
    /// </summary>
    private IEnumerator smogFade(bool display, float duration)
    {
        float endAlpha = display ? 1 : 0;
        if (display)
        {
            foreach(SpriteRenderer sr in smogs)
            {
                sr.GetComponent<fogScript>().isMove = true;
            }
        }
        fadeSprite(smogs[0].gameObject, smogs[0].color.a, endAlpha, duration,false, curve);
        yield return fadeSprite(smogs[1].gameObject, smogs[1].color.a, endAlpha, duration,false, curve);
        if (!display)
        {
            foreach (SpriteRenderer sr in smogs)
            {
                sr.GetComponent<fogScript>().isMove = false;
            }
        }
    }

    /// <summary>
    /// Moves the constant emission rate from its current value to toEmission along curve, then sets
    /// the exact target and optionally stops the system. With duration 0 the loop never runs, so
    /// the target applies at once.
    /// </summary>
    private IEnumerator particleFadeEmission(ParticleSystem par, float toEmission, float duration, bool stop = false)
    {
        float startTime = Time.time;
        float startEmission = par.emission.rateOverTime.constant;
        ParticleSystem.EmissionModule emission = par.emission;
        while (Time.time - startTime < duration)
        {
            emission.rateOverTime = startEmission + (toEmission - startEmission) * curve.Evaluate((Time.time - startTime) / duration);
            yield return 0;
        }

        emission.rateOverTime = toEmission;

        if (stop)
        {
            par.Stop();
        }
    }

    /// <summary>
    /// Fetches the current forecast. It checks the network, gets a location fix, requests
    /// OpenWeatherMap, and hands the first entry's condition to clear, rain or snow. Every failure
    /// goes through weatherError and ends the coroutine.
    /// </summary>
    private IEnumerator weatherGet()
    {
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            weatherError("おふらいん");
            yield break;
        }
        if (Input.location.isEnabledByUser)
        {
            // Uses an accuracy and update distance of 500 metres.
            Input.location.Start(500f, 500f);
            float maxWait = 10f;

            // Waits in 0.3-second steps for up to 10 seconds. Once less than one second of that
            // budget remains, the result is reported as a timeout whatever the status.
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                yield return new WaitForSeconds(0.3f);
                maxWait -= 0.3f;
            }

            if (maxWait < 1)
            {
                weatherError("いちじょうほう たいむあうと");
                Input.location.Stop();
                yield break;
            }

            if (Input.location.status == LocationServiceStatus.Failed)
            {
                weatherError("いちじょうほう　えらー");
                Input.location.Stop();
                yield break;
            }
            else
            {
                print("Location: " + Input.location.lastData.latitude + " " + Input.location.lastData.longitude + " " + Input.location.lastData.altitude + " " + Input.location.lastData.horizontalAccuracy + " " + Input.location.lastData.timestamp);
                lat = Input.location.lastData.latitude;
                lon = Input.location.lastData.longitude;
                Input.location.Stop();
            }
        }
        else
        {
            weatherError("いちじょうほう　ふきょか");
            yield break;
        }
        // cnt=2 asks for two forecast entries; only list[0] is read.
        string url = baseURL + "?lat=" + lat.ToString() + "&lon=" + lon.ToString() + "&APPID=" + apiKey + "&mode=json&cnt=2";
        WWW req = new WWW(url);

		yield return req;
        if (req.error != null || req.text == string.Empty)
        {
            Debug.Log(req.error);
            req.Dispose();
            weatherError("てんき　じょうほう　えらー");
            yield break;
        }

        Debug.Log(req.text);
        // MiniJSON yields dictionaries, lists, and whole numbers as long, which the cast of the id
        // relies on.
        var dic = Json.Deserialize(req.text) as Dictionary<string, object>;
        var list = (IList)dic["list"];
        var list0 = list[0] as Dictionary<string, object>;
        var main = list0["main"] as Dictionary<string, object>;
        var weather = (IList)list0["weather"];
        var wind = list0["wind"] as Dictionary<string, object>;
        var weather0 = (IDictionary)weather[0];
        var city = dic["city"] as Dictionary<string, object>;
        Debug.Log(weather0["id"]);
        Debug.Log(weather0["main"]);
        // Macron O and o are replaced with plain letters.
        string cityName = city.ContainsKey("name") ? city["name"].ToString().Replace("Ō", "O").Replace("ō", "o") : string.Empty;
        weatherDetailText.text = cityName + "\n" + weather0["main"];
        long weatherId = (long)weather0["id"];
        switch (weatherCheck(weatherId))
        {
            case 0:
                clear();
                break;
            case 1:
                if(weatherCheck(weatherId) == 1)
                {
                    // No rain amount counts as volume 0; a whole amount parses as long.
                    var rain = list0.ContainsKey("rain") ? list0["rain"] as Dictionary<string, object> : null;
                    rainVolume = rain != null && rain.ContainsKey("3h") ? Convert.ToDouble(rain["3h"]) : 0;
                }
                Debug.Log(rainVolume);
                rain();
                break;
            case 2:
                snow();
                break;
            default:
                clear();
                break;
        }
        req.Dispose();
        // Success clears the error flag, so weatherCycle goes back to 10-minute refetches.
        isWeatherError = false;
        yield return 0;
        isWeatherGet = false;
        Debug.Log("取得天気:" + isWeather);

        weatherErrorText.text = "";
    }

    /// <summary>
    /// Maps a condition id to 1 (rain) for ids below 600 and for 771, to 2 (snow) for 600 to 699,
    /// and to 0 (clear) for the rest. Examples: 500 gives 1, 601 gives 2, 800 gives 0.
    /// </summary>
    private int weatherCheck(long id)
    {
        if (id < 600 || id == 771)
        {
            return 1;
        }
        else if (id < 700)
        {
            return 2;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Treats any failure as no rain: it sets the error flag, shows the message and runs clear().
    /// When the failure is a missing location permission, it shows the settings panel if
    /// hasShouldShowRequestPermission is false, and otherwise the explain-then-ask flow.
    /// </summary>
    private void weatherError(string errorTxt = "")
    {
        isWeatherError = true;
        isWeatherGet = false;
        weatherErrorText.text = errorTxt;
        weatherDetailText.text = "error";
        clear();
        if (errorTxt == "いちじょうほう　ふきょか" && !hasPermission(AndroidPermission.ACCESS_FINE_LOCATION))
        {
            if (!hasShouldShowRequestPermission(AndroidPermission.ACCESS_FINE_LOCATION))
            {
                shouldPermissionAlert("てんき　じょうほう　を　しゅとく　する　には\nあぷり　の　けんげん　”いちじょうほう”　の\nきょか　が　ひつよう　です");
            }
            else
            {
                StartCoroutine(permissionAlert(AndroidPermission.ACCESS_FINE_LOCATION, "てんき　じょうほう　を　しゅとく　する　には\nあぷり　の　けんげん　”いちじょうほう”　の\nきょか　が　ひつよう　です"));
            }
        }

    }

    /// <summary>
    /// Stops the particle group for the current weather and plays the one for condition; 0, 1 and
    /// anything else map to the clear, rain and snow tags.
    /// </summary>
    private IEnumerator weatherSetup(int condition, double rainVolume = -1)
    {
        string stopTagName = (isWeather == 0) ? "ClearParticle" : (isWeather == 1) ? "RainParticle" : "SnowParticle";
        string playTagName = (condition == 0) ? "ClearParticle" : (condition == 1) ? "RainParticle" : "SnowParticle";

        foreach (GameObject obj in GameObject.FindGameObjectsWithTag(stopTagName))
        {
            ParticleSystem par = obj.GetComponent<ParticleSystem>();
            par.Stop();
        }
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag(playTagName))
        {
            ParticleSystem par = obj.GetComponent<ParticleSystem>();
            par.Play();
        }

        if (condition == 1)
        {

        }
        yield return 0;
    }

    /// <summary>
    /// Per-frame walk clock, active only when isTank is 0 and the overlay is down. It starts the
    /// tank when the weather leaves smog and stops it on smog. It counts mainDuration down, twice
    /// as fast under boost, and saves every second. Once the walk runs out, it ends the walk by
    /// breaking the tank or reaching debris.
    /// </summary>
    private IEnumerator walkCycle()
    {
        int thisWeather = 0;
        bool wasStopped = false;
        float saveDuration = 0f;
        bool onceStop = false;
        while (true)
        {
            yield return 0;
            while (isReturn)
            {
                yield return 0;
            }
            if(isTank == 0)
            {
                // thisWeather holds the weather last acted on. It starts at 0, so rain or snow at
                // launch starts the tank on the first frame of a walk.
                if (thisWeather != isWeather && !isEvent)
                {
                    if (thisWeather == 0)
                    {
                        if(isWeather != 0)
                        {
                            tank.walk(false);
                            // onceStop marks a walk in motion, so the end action fires once per
                            // started walk.
                            onceStop = true;
                        }
                    }
                    else if(isWeather == 0)
                    {
                        tank.isWalk = false;
                    }
                    thisWeather = isWeather;
                }

                if (isWeather != 0)
                {
                    // wasStopped means the tank was not walking last frame; a walk that just
                    // resumed starts moving again.
                    if (wasStopped && !isEvent)
                    {
                        tank.walk(false);
                        onceStop = true;
                        wasStopped = false;
                    }
                    if (0 < mainDuration)
                    {
                        mainDuration -= Time.deltaTime;
                        if (0 < boostDuration)
                        {
                            mainDuration -= Time.deltaTime;
                            boostDuration -= Time.deltaTime;
                            if (!isBoost)
                            {
                                boostButton.transform.localScale = Vector2.zero;
                                boostDurationLabel.transform.localScale = Vector2.one;
                                isBoost = true;
                            }
                        }
                        else if(isBoost)
                        {
                            boostButton.transform.localScale = Vector2.one;
                            boostDurationLabel.transform.localScale = Vector2.zero;
                            isBoost = false;
                        }
                        saveDuration += Time.deltaTime;
                        // About once a second, the countdown is saved and the boost label
                        // refreshed.
                        if (1 < saveDuration)
                        {
                            walkSave();
                            saveDuration -= 1;
                            Debug.Log(mainDuration);
                            Debug.Log(testamentCount);
                            if (isBoost)
                            {
                                // Formats as mm:ss with two digits each. Example: 605.4 seconds
                                // rounds to 605 and shows 10:05.
                                string m = (Mathf.RoundToInt(boostDuration) / 60).ToString();
                                if (m.Length == 1)
                                {
                                    m = "0" + m;
                                }
                                string s = (Mathf.RoundToInt(boostDuration) % 60).ToString();
                                if (s.Length == 1)
                                {
                                    s = "0" + s;
                                }
                                boostDurationLabel.text = m + ":" + s;
                            }
                        }
                    }
                    else if (onceStop)
                    {
                        if(3 <= testamentCount)
                        {
                            tankBreak();
                        }
                        else
                        {
                            StartCoroutine(arrival());
                        }
                        onceStop = false;
                    }
                }
              
            }
            else
            {
              
                // Remembers that the walk was not running, so the tank is restarted when isTank
                // becomes 0 again.
                if (!wasStopped)
                {
                    wasStopped = true;
                }
            }
        }
    }

    private void walkSave()
    {
        PlayerPrefs.SetFloat("MAIN_DURATION", mainDuration);
        PlayerPrefs.SetFloat("BOOST_DURATION", boostDuration);
        PlayerPrefs.Save();
    }

	/// <summary>
	/// Prepares the next walk. It saves isTank 3 first, so an interrupted run is retried by
	/// returnSetup. It then chooses the text for the next debris, stores it as WAIT_TESTAMENT, sets
	/// the walk length and finally saves isTank 0. Any error only shows a message and leaves the
	/// state at 3.
	/// </summary>
	private IEnumerator newWalkStart()
	{
		isTank = 3;
		PlayerPrefs.SetInt("ISTANK", isTank);
		PlayerPrefs.Save();
        bool testamentBool = true;
        string str = string.Empty;

        // With three texts handled, the walk ends in a break, marked by theEnd, which is not
        // stored.
        if (3 <= testamentCount)
        {
            str = "theEnd";
        }
        else if(level < tutorialSpans.Length)
        {
            // Levels 0 to 2 use local text resources named by the level.
            str = Resources.Load<TextAsset>("testament/" + level).text;
        }
        else
        {
            testamentBool = true;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                walkError("おふらいん");
                yield break;
            }
            if (testamentBool)
            {
                // length stays -1 while waiting, becomes -2 on error, and otherwise becomes the
                // highest number in the table.
                int length = -1;
                var ncmbQuery = new NCMB.NCMBQuery<NCMB.NCMBObject>("testament");
                ncmbQuery.Limit = 1;
                ncmbQuery.OrderByDescending("number");
                ncmbQuery.FindAsync((List<NCMB.NCMBObject> objList, NCMBException e) =>
                {

                    if (e != null)
                    {
                        length = -2;
                    }
                    else
                    {
                        foreach (var o in objList)
                        {
                            length = int.Parse(o["number"].ToString());
                        }
                    }
                });

                // Gives the server three seconds.
                float timeout = 0f;
                bool once = true;
                while (length == -1)
                {
                    yield return 0;
                    timeout += Time.deltaTime;
                    if (3 < timeout && once)
                    {
                        once = false;
                        walkError("ざんがい　じょうほう　たいむあうと");
                        yield break;
                    }
                    if (length == -2)
                    {
                        walkError("ざんがい　じょうほう　えらー");
                        yield break;
                    }
                }
                Debug.Log(length);
                string voice = string.Empty;
                if (random(100) < 130)
                {
                    // Tries up to ten random numbers from 0 to length - 1; a number with no row
                    // leaves voice empty, and another is tried. isAnswered is only set on success,
                    // so an error shows up as voice 'error' in the wait loop.
                    int voiceSearchCount = 0;
                    while (voice == string.Empty && voiceSearchCount < 10)
                    {
                        int number = UnityEngine.Random.Range(0, length);
                        bool isAnswered = false;
                        var testamentQuery = new NCMB.NCMBQuery<NCMB.NCMBObject>("testament");
                        testamentQuery.WhereEqualTo("number", number);
                        testamentQuery.FindAsync((List<NCMB.NCMBObject> objList, NCMBException e) =>
                        {
                            if (e != null)
                            {
                                voice = "error";
                            }
                            else
                            {
                                foreach (var o in objList)
                                {
                                    voice = o["voice"].ToString();
                                }
                                Debug.Log(voice);
                                isAnswered = true;
                            }
                        });

                        while (!isAnswered)
                        {
                            if(voice == "error")
                            {
                                walkError("ざんがい　じょうほう　えらー");
                                yield break;
                            }
                            yield return 0;
                        }
                        voiceSearchCount++;
                    }
                }
                else
                {
                    // Looks at the rows numbered strictly between number and number + 30. It takes
                    // the first with five or more '@', or else the one with the most '@'. Example:
                    // counts 2, 4 and 1 give the second row. Rows without '@' are never chosen.
                    int number = UnityEngine.Random.Range(0, length);
                    bool isAnswered = false;
                    var testamentQuery = new NCMB.NCMBQuery<NCMB.NCMBObject>("testament");
                    testamentQuery.WhereGreaterThan("number", number);
                    testamentQuery.WhereLessThan("number", number + 30);
                    testamentQuery.FindAsync((List<NCMB.NCMBObject> objList, NCMBException e) =>
                    {
                        if (e != null)
                        {
                            voice = "error";
                        }
                        else
                        {
                            string candidateVoice = string.Empty;
                            int atCount = 0;
                            int maxAtCount = 0;
                            foreach (var o in objList)
                            {
                                candidateVoice = o["voice"].ToString();
                                atCount = countOf(candidateVoice, "@");
                                Debug.Log(candidateVoice);
                                if (5 <= atCount)
                                {
                                    voice = candidateVoice;
                                    break;
                                }
                                else if(maxAtCount < atCount)
                                {
                                    voice = candidateVoice;
                                    maxAtCount = atCount;
                                }
                            }
                            isAnswered = true;
                        }
                    });

                    while (!isAnswered)
                    {
                        if (voice == "error")
                        {
                            walkError("ざんがい　じょうほう　えらー");
                            yield break;
                        }
                        yield return 0;
                    }
                }
                // If no text was found, this ends as an error and isTank stays 3.
                if(voice != string.Empty)
                {
                    str = voice;
                }
                else
                {
                     walkError("ざんがい　じょうほう　えらー");
                     yield break;
                }
            }
        }
        if (str != "theEnd")
        {
            PlayerPrefs.SetString("WAIT_TESTAMENT", str);
            Debug.Log(str);
        }
		// Tutorial levels use tutorialSpans, so level 1 gives 600 s. Later walks get 1800 plus 0
		// to 1799 seconds, so 30 to just under 60 minutes.
		mainDuration = level < tutorialSpans.Length ? tutorialSpans[level] : 30 * 60 + UnityEngine.Random.Range(0, 1800);
		PlayerPrefs.SetFloat("MAIN_DURATION", mainDuration);
        if(level < tutorialSpans.Length)
        {
            level++;
            PlayerPrefs.SetInt("LEVEL", level);
        }


		isTank = 0;
		PlayerPrefs.SetInt("ISTANK", isTank);
        weatherErrorText.text = "";
		PlayerPrefs.Save();
	}

    /// <summary>
    /// Only shows the message; newWalkStart has already left isTank at 3 for a retry.
    /// </summary>
    private void walkError(string errorTxt)
    {
        weatherErrorText.text = errorTxt;
    }

    /// <summary>
    /// Counts by length difference, so for a one-character target the result is the number of
    /// occurrences. Example: 'a@b@' with '@' gives 4 - 2 = 2.
    /// </summary>
    private int countOf(string str,string target)
    {
        return str.Length - str.Replace(target, "").Length;
    }

    /// <summary>
    /// Checks once a second and calls arrival when nextSpan has passed since walkStartTime or after
    /// 30 minutes, whichever comes first.
    /// </summary>
    private IEnumerator walking()
    {
        var wait = new WaitForSeconds(1);
        while (true)
        {
            TimeSpan walkSpan = UnbiasedTime.Instance.Now() - walkStartTime;
            if (walkSpan < nextSpan)
            {
                if (30 < walkSpan.TotalMinutes)
                {
                    StartCoroutine(arrival());
                    yield break;
                }
            }
            else
            {
                StartCoroutine(arrival());
                yield break;
            }
            yield return wait;
        }
    }

    /// <summary>
    /// Ends a walk at debris. It makes the debris if needed, starts the debris music and fades the
    /// main music over nine seconds. It then waits until the debris is at x 4.5 or less before
    /// stopping the tank and setting its isDebris flag.
    /// </summary>
    private IEnumerator arrival()
    {
        if(debris == null)
        {
            debris = Instantiate(debrisPrefab);
        }
        StartCoroutine(debrisBgmLoop());
        fadeAudio(bgmPlayer, 1f, 0f, 9);

        while (4.5 < debris.transform.localPosition.x)
        {
            yield return 0;
        }

        tank.isWalk = false;

        tank.isDebris = true;
    }

    /// <summary>
    /// Loops the debris music by cross-fading two sources. Each plays and fades in over nine
    /// seconds, and when its clip passes 160 seconds it fades out while the other starts. When
    /// isDebrisLoop clears, it stops the fades and waits for a new walk (isTank 0). It then fades
    /// both sources out over five seconds and destroys them.
    /// </summary>
    private IEnumerator debrisBgmLoop()
    {
        isDebrisLoop = true;
        int count = 0;
        AudioSource[] loops = { getAudioPlayer(), getAudioPlayer() };
        Coroutine[] loopCoroutine = new Coroutine[2];
        AudioClip clip = loadClip("debrisBgm_A");
        foreach (AudioSource loop in loops)
        {
            loop.clip = clip;
        }

        while (true)
        {
            loops[count].Play();
            loopCoroutine[count] = fadeAudio(loops[count], 0, 1, 9);
            while (loops[count].time < 160)
            {
                yield return 0;
                if (!isDebrisLoop)
                {
                    break;
                }
            }
            if (!isDebrisLoop)
            {
                break;
            }
            loopCoroutine[count] = fadeAudio(loops[count], 1, 0, 9);

            count = (count == 0) ? 1 : 0;
        }

        foreach(Coroutine c in loopCoroutine)
        {
            if(c != null)
            {
                StopCoroutine(c);
            }
        }

        while (isTank != 0)
        {
            yield return 0;
        }

        fadeAudio(loops[0], loops[0].volume, 0, 5);
        yield return fadeAudio(loops[1], loops[1].volume, 0, 5);

        foreach (AudioSource a in loops)
        {
            Destroy(a.gameObject);
        }
    }

    public void debrisStop()
    {
        StartCoroutine(debrisStopCoroutine());
    }

    /// <summary>
    /// Marks the tank stopped at debris and saves that at once. After two seconds it pops the
    /// debris button up beside the debris, from y -400 to -47. The loop is restarted only if it is
    /// not already running, as after a relaunch.
    /// </summary>
    private IEnumerator debrisStopCoroutine()
    {
        isTank = 1;
        PlayerPrefs.SetInt("ISTANK", isTank);
        PlayerPrefs.Save();
        yield return new WaitForSeconds(2);
        debrisButton.transform.position = new Vector2(debris.transform.position.x + 1, debris.transform.position.y);
        scaleTo(debrisButton, 1, 1, 0.5f, curve);
        moveTo(debrisButton, debrisButton.transform.localPosition.x, -400, 0);
        moveTo(debrisButton, debrisButton.transform.localPosition.x, -47, 0.5f, false, curve);

        if (!isDebrisLoop)
        {
            StartCoroutine(debrisBgmLoop());
        }
        bgmPlayer.clip = loadClip("debrisBgm_B");
        bgmPlayer.Play();
    }

    private void tankBreak()
    {
        StartCoroutine(tankBreakCoroutine());
    }

    /// <summary>
    /// Slows the tank linearly from its boost down to 0.2 over 30 seconds, then sets tankBreak.
    /// Example: boost 1.2 drops by 1/30 each second. isBreak is cleared once the tank is past x 0,
    /// and the coroutine quits if the overlay comes up.
    /// </summary>
    private IEnumerator tankBreakCoroutine()
    {
        tank.isBreak = true;
        float startTime = Time.time;
        float startSpeed = tank.boost - 0.2f;
        float duration = 30;

        while (0.2f < tank.boost)
        {
            tank.boost -= (startSpeed / duration) * Time.deltaTime;
            if (0 < tank.gameObject.transform.localPosition.x)
            {
                tank.isBreak = false;
            }
            yield return 0;
            if (isReturn)
            {
                yield break;
            }
        }
        tank.boost = 0.2f;
        tank.tankBreak = 1;
    }

    public void tankBreakEvent()
    {
        StartCoroutine(tankBreakEventCoroutine());
    }

    /// <summary>
    /// After three seconds, swaps the tank for its broken prefab. Each BreakTank part takes the
    /// position and rotation of the TankParts object with the same name, and the real tank is
    /// hidden by scaling it to zero. Parts with no match keep the prefab pose.
    /// </summary>
    private IEnumerator tankBreakEventCoroutine()
    {
        yield return new WaitForSeconds(3);
        GameObject breakTank = Instantiate(breakTankPrefab);
        GameObject[] breakParts = GameObject.FindGameObjectsWithTag("BreakTank");
        GameObject[] tankParts = GameObject.FindGameObjectsWithTag("TankParts");
        foreach (GameObject breakPart in breakParts)
        {
            foreach (GameObject tankPart in tankParts)
            {
                if (tankPart.name == breakPart.name)
                {
                    breakPart.transform.position = tankPart.transform.position;
                    breakPart.transform.rotation = tankPart.transform.rotation;
                    break;
                }
            }
        }
        tank.gameObject.transform.localScale = Vector2.zero;
    }

    public void theEnd()
    {
        StartCoroutine(theEndCoroutine());
    }

    /// <summary>
    /// isTank becomes 2 at once but is saved only after the three-second delay. The save comes
    /// together with the break music and the button rising from y -400 to 0 at the tank.
    /// </summary>
    private IEnumerator theEndCoroutine()
    {
        isTank = 2;
        yield return new WaitForSeconds(3);
        bgmPlayer.clip = loadClip("break");
        bgmPlayer.Play();

        tankDebrisButton.transform.position = tank.transform.position;
        scaleTo(tankDebrisButton, 1, 1, 0.5f, curve);
        moveTo(tankDebrisButton, tankDebrisButton.transform.localPosition.x, -400, 0);
        moveTo(tankDebrisButton, tankDebrisButton.transform.localPosition.x, 0, 0.5f, false, curve);

        PlayerPrefs.SetInt("ISTANK", isTank);
        PlayerPrefs.Save();
    }

    public void bgmStop(float duration)
    {
        fadeAudio(bgmPlayer, 1f, 0f, duration);
    }

    /// <summary>
    /// Opens the debris texts. It moves the camera up and the canvas down, and splits
    /// WAIT_TESTAMENT on '&amp;' into at most as many texts as there are buttons. Both '@' and line
    /// breaks show as full-width spaces. Button 0 stays put. With 2 texts button 1 is centred; with
    /// 3, buttons 1 and 2 go to x -450 and 450; with 4, buttons 1 to 3 spread to -900, 0 and 900.
    /// </summary>
    public void debrisButtonDown()
    {

        moveTo3(Camera.main.gameObject, 0, 10, 1,false,curve);
        moveTo(canvas, 0, -1100, 1,false, curve);
        scaleTo(debrisButton, 1, 0, 0);
        moveTo(debrisButton, 492, -300, 0);

        debrisTestamentGroup.transform.localScale = Vector2.one;
        string str = PlayerPrefs.GetString("WAIT_TESTAMENT");
        testaments = str.Split('&');
        if (testaments.Length > testamentButtons.Length)
        {
            Array.Resize(ref testaments, testamentButtons.Length);
        }
        int i;
        for (i = 0; i < testaments.Length; i++)
        {
            string txt = testaments[i].Replace("@", "\n").Replace("\n", "　");
            testamentButtons[i].GetComponentInChildren<Text>().text = txt;
            testamentButtons[i].transform.localScale = Vector2.one;
        }
        for (; i < 4; i++)
        {
            testamentButtons[i].transform.localScale = Vector2.zero;
        }

        if(1 < testaments.Length)
        {
            if (testaments.Length == 2)
            {
                moveTo(testamentButtons[1], 0, 620, 0);
            }
            else if (testaments.Length == 3)
            {
                moveTo(testamentButtons[1], -450, 620, 0);
                moveTo(testamentButtons[2], 450, 620, 0);
            }
            else
            {
                moveTo(testamentButtons[1], -900, 620, 0);
                moveTo(testamentButtons[2], 0, 560, 0);
                moveTo(testamentButtons[3], 900, 620, 0);
            }
        }
        else
        {
            i = 1;
            for(;i < 4; i++)
            {
                testamentButtons[i].transform.localScale = Vector2.zero;
            }
        }
    }

    public void testamentButtonDown(int num)
    {
        StartCoroutine(testamentButtonDownSetup(num));
    }

    /// <summary>
    /// Records the opened index for allReadCheck, shows the skip button, slides the group away and
    /// starts the reader. Debris texts pass true; stored texts pass false.
    /// </summary>
    private IEnumerator testamentButtonDownSetup(int num)
    {
        backNumber = 3;
        readNumber += num;
        testamentNumber = num;
        scaleTo(skipButton, 1f, 1f, 0f);
        yield return moveTo(testamentGroup, -2000, 1100, 1, false, curve);
        scenario.start(testaments[num],true);
        Debug.Log("e");
    }

    public void scenarioEnd()
    {
        StartCoroutine(scenarioEndSetup());
    }

    /// <summary>
    /// Closes the reader. backNumber 2 (opened from the stored list) returns to 1, and anything
    /// else returns to 0. The group slides back before the reader stops.
    /// </summary>
    private IEnumerator scenarioEndSetup()
    {
        if(backNumber == 2)
        {
            backNumber = 1;
        }
        else
        {
            backNumber = 0;
        }
        yield return moveTo(testamentGroup, 0, 1100, 1, false, curve);
        scenario.scenarioStop(true);
        scaleTo(pickGroup, 0, 0, 0, curve);
    }

    /// <summary>
    /// Stops the reader and shows the pick choices.
    /// </summary>
    public void scenarioSkip()
    {
        scenario.scenarioStop(true);
        scaleTo(pickGroup, 1, 1, 0.5f, curve);
    }

    /// <summary>
    /// Keeping a text needs every listed text opened first; otherwise the unread alert is shown and
    /// the choice remembered.
    /// </summary>
    public void pickTrueButton()
    {
        if (allReadCheck())
        {
            StartCoroutine(pickTrueButtonCoroutine());
        }
        else
        {
            pickTrue = true;
            noReadAlertGroup.transform.localScale = Vector2.one;
            backNumber = 5;
        }
    }

    /// <summary>
    /// Keeps the opened text: counts it, starts the next walk and appends '&amp;' plus the text to
    /// TESTAMENT, so the stored string begins with '&amp;'. Example: keeping A then B stores
    /// '&amp;A&amp;B'. isEvent holds walkCycle off while the tank walks for three seconds. Nine
    /// seconds in, the weather music returns, the debris loop ends, and clearing isEvent lets
    /// walkCycle restart the tank.
    /// </summary>
    private IEnumerator pickTrueButtonCoroutine()
    {
        backNumber = 0;
        readNumber = "";
        isEvent = true;

        testamentCount++;
        PlayerPrefs.SetInt("COUNT", testamentCount);
        StartCoroutine(newWalkStart());
        PlayerPrefs.SetString("TESTAMENT", PlayerPrefs.GetString("TESTAMENT", "") + "&" + testaments[testamentNumber]);
        PlayerPrefs.Save();

        fadeAudio(bgmPlayer, 1, 0, 8);

        yield return scaleTo(pickGroup, 0, 0, 0.5f, curve);
        moveTo3(Camera.main.gameObject, 0, 0, 3f, false, curve);
        yield return moveTo(canvas, 0, 0, 3f, false, curve);

        moveTo(testamentGroup, 0, 1100, 0);
        scaleTo(debrisTestamentGroup, 0, 0, 0);
        tank.walk(true);
        yield return new WaitForSeconds(3);
        tank.isWalk = false;
        yield return new WaitForSeconds(6);
        // Smog gets its own clip; every other weather uses the rain clip.
        string bgmName = isWeather == 0 ? "smog" : (isWeather == 1 || isWeather == 3) ? "artificialRain" : "artificialRain";
        bgmPlayer.clip = loadClip(bgmName);
        bgmPlayer.Play();

        isDebrisLoop = false;

        isEvent = false;
    }

    public void pickFalseButton()
    {
        StartCoroutine(pickFalseButtonCoroutine());
    }

    private IEnumerator pickFalseButtonCoroutine()
    {
        yield return scaleTo(pickGroup, 0, 0, 0.5f, curve);
        moveTo(testamentGroup, 0, 1100, 1, false, curve);
    }

    public void dontPickButton()
    {
        if (allReadCheck())
        {
            StartCoroutine(dontPickButtonCoroutine());
        }
        else
        {
            pickTrue = false;
            backNumber = 5;
            noReadAlertGroup.transform.localScale = Vector2.one;
        }
    }

    /// <summary>
    /// Passes on the texts. It counts the debris as handled and starts the next walk without
    /// storing anything. isEvent is not set, so walkCycle restarts the tank as soon as newWalkStart
    /// sets isTank 0.
    /// </summary>
    private IEnumerator dontPickButtonCoroutine()
    {
        backNumber = 0;
        readNumber = "";

        testamentCount++;
        PlayerPrefs.SetInt("COUNT", testamentCount);
        StartCoroutine(newWalkStart());
        PlayerPrefs.Save();        

        isDebrisLoop = false;
       string bgmName = isWeather == 0 ? "smog" : (isWeather == 1 || isWeather == 3) ? "artificialRain" : "artificialRain";
        fadeAudio(bgmPlayer, 1f, 0f, 8, loadClip(bgmName));

        yield return scaleTo(pickGroup, 0, 0, 0.5f, curve);
        moveTo3(Camera.main.gameObject, 0, 0, 3f, false, curve);
        yield return moveTo(canvas, 0, 0, 3f, false, curve);

        moveTo(testamentGroup, 0, 1100, 0);
        scaleTo(debrisTestamentGroup, 0, 0, 0);
    }

    /// <summary>
    /// True when every index from 0 to testaments.Length - 1 appears in readNumber. Example:
    /// readNumber '02' with three texts is false, since 1 is missing.
    /// </summary>
    private bool allReadCheck()
    {
        bool allRead = true;
        for (int i = 0; i < testaments.Length; i++)
        {
            if (readNumber.IndexOf(i.ToString()) == -1)
            {
                allRead = false;
            }
        }
        return allRead;
    }

    /// <summary>
    /// Goes ahead with the choice saved by pickTrueButton or dontPickButton.
    /// </summary>
    public void noReadTrue()
    {
        if (pickTrue)
        {
            StartCoroutine(pickTrueButtonCoroutine());
        }
        else
        {
            StartCoroutine(dontPickButtonCoroutine());
        }
        noReadAlertGroup.transform.localScale = Vector2.zero;
    }

    public void noReadFalse()
    {
        noReadAlertGroup.transform.localScale = Vector2.zero;
        backNumber = 3;
    }

    /// <summary>
    /// Shows the kept texts. After splitting on '&amp;', element 0 is the empty text before the
    /// first '&amp;', so button i shows element i + 1. For example, '&amp;A&amp;B' gives three
    /// elements and two buttons at x -450 and 450. Without any '&amp;' nothing is kept and all
    /// buttons hide.
    /// </summary>
    public void tankButtonDown()
    {
        backNumber = 1;
        moveTo3(Camera.main.gameObject, 0, 10, 0.5f, false, curve);
        moveTo(canvas, 0, -1100, 0.5f, false, curve);
        getTestamentGroup.transform.localScale = Vector2.one;


        int i = 0;
        string str = PlayerPrefs.GetString("TESTAMENT", "");
        if (str.IndexOf("&") != -1)
        {
            testaments = str.Split('&');
            if (testaments.Length == 2)
            {
                moveTo(getTestamentButtons[0], 0, 0, 0);
            }
            else if (testaments.Length == 3)
            {
                moveTo(getTestamentButtons[0], -450, 0, 0);
                moveTo(getTestamentButtons[1], 450, 0, 0);
            }
            else
            {
                moveTo(getTestamentButtons[0], -900, 0, 0);
                moveTo(getTestamentButtons[1], 0, 0, 0);
                moveTo(getTestamentButtons[2], 900, 0, 0);
            }
            for (; i < 3; i++)
            {
                if (i <= testaments.Length - 2)
                {
                    getTestamentButtons[i].transform.localScale = Vector2.one;
                    getTestamentButtons[i].GetComponentInChildren<Text>().text = testaments[i + 1].Replace("@", "\n").Replace("\n", "　");
                }
                else
                {
                    getTestamentButtons[i].transform.localScale = Vector2.zero;
                }
            }
        }
        else
        {
            for (; i < 3; i++)
            {
                getTestamentButtons[i].transform.localScale = Vector2.zero;
            }
        }
    }

    public void getTestamentBackButtonDown()
    {
        StartCoroutine(getTestamentBackButtonDownCoroutine());
    }

    /// <summary>
    /// Camera and canvas move back first; the group hides after their half-second move.
    /// </summary>
    private IEnumerator getTestamentBackButtonDownCoroutine()
    {
        backNumber = 0;
        moveTo3(Camera.main.gameObject, 0, 0, 0.5f, false, curve);
        moveTo(canvas, 0, 0, 0.5f, false, curve);
        yield return new WaitForSeconds(0.5f);
        scaleTo(getTestamentGroup, 0, 0, 0);
    }

    public void getTestamentButtonDown(int num)
    {
        StartCoroutine(getTestamentButtonDownCoroutine(num));
    }

    /// <summary>
    /// backNumber 2 makes closing the reader return to this list.
    /// </summary>
    private IEnumerator getTestamentButtonDownCoroutine(int num)
    {
        backNumber = 2;
        scaleTo(skipButton, 0f, 0f, 0f);
        testamentNumber = num;
        scaleTo(skipButton, 0f, 0f, 0f);
        yield return moveTo(testamentGroup, -2000, 1100, 1, false, curve);
        scenario.start(testaments[num], false);
    }

    /// <summary>
    /// Opens the broken-tank view with the keyboard. The kept texts are listed as in tankButtonDown
    /// but stacked vertically: y 0 for one, 350 and -350 for two, 700, 0 and -700 for three.
    /// </summary>
    public void tankDebrisButtonDown()
    {

        moveTo3(Camera.main.gameObject, 0, 10, 0.5f, false, curve);
        moveTo(canvas, 0, -1100, 0.5f, false, curve);
        keybord.gameObject.transform.localScale = Vector2.one;

        int i = 0;
        string str = PlayerPrefs.GetString("TESTAMENT", "");
        if (str.IndexOf("&") != -1)
        {
            testaments = str.Split('&');
            if (testaments.Length == 2)
            {
                moveTo(putTestamentButtons[0], 0, 0, 0);
            }
            else if (testaments.Length == 3)
            {
                moveTo(putTestamentButtons[0], 0, 350, 0);
                moveTo(putTestamentButtons[1], 0, -350, 0);
            }
            else
            {
                moveTo(putTestamentButtons[0], 0, 700, 0);
                moveTo(putTestamentButtons[1], 0, 0, 0);
                moveTo(putTestamentButtons[2], 0, -700, 0);
            }
            for (; i < 3; i++)
            {
                if (i <= testaments.Length - 2)
                {
                    putTestamentButtons[i].transform.localScale = Vector2.one;
                    putTestamentButtons[i].GetComponentInChildren<Text>().text = testaments[i + 1].Replace("@", "\n").Replace("\n", "　");
                }
                else
                {
                    putTestamentButtons[i].transform.localScale = Vector2.zero;
                }
            }
        }
        else
        {
            for (; i < 3; i++)
            {
                putTestamentButtons[i].transform.localScale = Vector2.zero;
            }
        }
        scaleTo(tankDebrisButton, 0, 0, 5f, curve);
        keybord.start();
    }

    public void putTestamentButtonDown(int num)
    {
        StartCoroutine(putTestamentButtonDownCoroutine(num));
    }

    /// <summary>
    /// backNumber 3 makes closing the reader return to the main view.
    /// </summary>
    private IEnumerator putTestamentButtonDownCoroutine(int num)
    {
        backNumber = 3;
        scaleTo(skipButton, 0f, 0f, 0f);
        testamentNumber = num;
        scaleTo(skipButton, 0f, 0f, 0f);
        yield return moveTo(testamentGroup, -2000, 1100, 1, false, curve);
        scenario.start(testaments[num], false);
    }
 
    public void send(string voice)
    {
        sendCoroutine = StartCoroutine(sendSetup(voice));
    }

    /// <summary>
    /// Sends the typed text plus every kept text as one new row. With nothing to send, it hands
    /// back to keybord.sendEvent. Otherwise it reads the highest number and saves the row as that
    /// number + 1 (41 gives 42) with a per-install id. A failed callback sets timeout to 10, so the
    /// wait below gives up on its next frame. Success clears the kept texts and starts sendEvent.
    /// </summary>
    private IEnumerator sendSetup(string voice)
    {
        voice += PlayerPrefs.GetString("TESTAMENT");
        if(voice == string.Empty)
        {
            keybord.sendEvent();
            yield break;
        }
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            int length = -1;
            bool waitNCMB = true;

            float timeout = 0f;
            var ncmbQuery = new NCMB.NCMBQuery<NCMB.NCMBObject>("testament");
            ncmbQuery.Limit = 1;
            ncmbQuery.OrderByDescending("number");
            ncmbQuery.FindAsync((List<NCMB.NCMBObject> objList, NCMBException e) =>
            {

                if (e != null)
                {
                    timeout = 10f;
                }
                else
                {

                    foreach (var o in objList)
                    {
                        Debug.Log("num = " + o["number"]);
                        Debug.Log(o["voice"].ToString());
                        length = int.Parse(o["number"].ToString());
                        NCMB.NCMBObject obj = new NCMB.NCMBObject("testament");
                        obj.Add("voice", voice);
                        obj.Add("number", length + 1);
                        // The id is drawn once from 0 to 1999999999 and reused on later sends.
                        if (PlayerPrefs.GetInt("ID", -1) == -1)
                        {
                            PlayerPrefs.SetInt("ID", UnityEngine.Random.Range(0, 2000000000));
                        }
                        obj.Add("id", PlayerPrefs.GetInt("ID", -1));
                        obj.SaveAsync((NCMBException error) =>
                        {
                            if (error != null)
                            {
                                timeout = 10f;
                            }
                            else
                            {
                                waitNCMB = false;
                                Debug.Log(voice);
                            }
                        });
                    }
                }
            });


            // The wait lasts eight seconds in all. If the query finds no row, nothing is saved and
            // the wait ends in the timeout.
            while (waitNCMB)
            {
                timeout += Time.deltaTime;
                if (8 < timeout)
                {
                    sendError("そうしん　えらー");
                    yield break;
                }
                yield return 0;
            }
            sendErrorText.text = "";
            PlayerPrefs.SetString("TESTAMENT", string.Empty);
            PlayerPrefs.Save();
            StartCoroutine(sendEvent());

        }
        else
        {
            sendError("おふらいん");
        }
    }

    private void sendError(string errorTxt)
    {
        sendErrorText.text = errorTxt;
    }

    /// <summary>
    /// Plays the restart after a send. It resets the text count and boost, starts a new walk,
    /// leaves debris where the tank was, and ramps up CRT noise on both cameras over three seconds.
    /// Under the overlay it reloads scenery and places the home and a small tank at x -12.5. It
    /// then ramps the noise away and lets the tank walk in.
    /// </summary>
    private IEnumerator sendEvent()
    {
        isEvent = true;
        isSendEvent = true;
        testamentCount = 0;
        boostDuration = 0f;
        // newWalkStart runs until its first yield, so ISTANK saves whatever state it reached: 0
        // for a local text with nothing to wait on, 3 while a server query is pending.
        StartCoroutine(newWalkStart());
        PlayerPrefs.SetInt("COUNT", testamentCount);
        PlayerPrefs.SetInt("ISTANK", isTank);
        PlayerPrefs.SetString("IS_WRITING", string.Empty);
        PlayerPrefs.SetFloat("BOOST_DURATION", boostDuration);
        PlayerPrefs.Save();

        scaleTo(tank.gameObject, 0f, 0f, 0f);
        GameObject tankDebris = Instantiate(debrisPrefab);
        moveTo(tankDebris, tank.transform.localPosition.x, tankDebris.transform.localPosition.y, 0f);
        moveTo3(Camera.main.gameObject, 0, 0, 3f, false, curve);
        yield return moveTo(canvas, 0, 0, 3f, false, curve);
        scaleTo(keybord.gameObject, 0f, 0f, 0f);

        yield return new WaitForSeconds(3);

        fadeAudio(bgmPlayer, 1f, 0f, 3f);

        sePlayer.clip = loadClip("breakNoise_A");
        sePlayer.Play();

        float startTime = Time.time;
        CRT crt = Camera.main.GetComponent<CRT>();
        CRT crt2 = GameObject.FindWithTag("SubCamera").GetComponent<CRT>();
        while (Time.time - startTime < 3)
        {
            float value = curve.Evaluate((Time.time - startTime) / 3);
            crt.NoiseX = value;
            crt.ScanLineTail = 2 - 2 * value;
            crt2.NoiseX = value;
            crt2.ScanLineTail = 2 - 2 * value;
            yield return 0;
        }
        // The overlay sets isReturn, pausing walkCycle and weatherCycle until it clears below.
        isReturn = true;
        loadObjects[0].transform.localScale = Vector2.one;
        StartCoroutine(loadEffect());
        crt.NoiseX = 0f;
        crt.ScanLineTail = 2f;
        crt2.NoiseX = 0f;
        crt2.ScanLineTail = 2f;
        yield return 0;
        objectReload();

        Destroy(tankDebris);

        Instantiate(homePrefab);
        scaleTo(tank.gameObject, 0.277f, 0.277f, 0f);
        moveTo(tank.gameObject, -12.5f, tank.transform.localPosition.y, 0f);
        yield return new WaitForSeconds(4);
        isSendEvent = false;
        crt.NoiseX = 1f;
        crt.ScanLineTail = 0f;
        crt2.NoiseX = 1f;
        crt2.ScanLineTail = 0f;
        loadObjects[0].transform.localScale = Vector2.zero;

        string bgmName = isWeather == 0 ? "smog" : (isWeather == 1 || isWeather == 3) ? "artificialRain" : "artificialRain";
        bgmPlayer.clip = loadClip(bgmName);
        bgmPlayer.Play();
        fadeAudio(bgmPlayer, 0, 1f, 3f);
        sePlayer.clip = loadClip("breakNoise_B");
        sePlayer.Play();
        isReturn = false;
        startTime = Time.time;
        while (Time.time - startTime < 3)
        {
            float value = curve.Evaluate((Time.time - startTime) / 3);
            crt.NoiseX = 1 - value;
            crt.ScanLineTail = 2 * value;
            crt2.NoiseX = 1 - value;
            crt2.ScanLineTail = 2 * value;
            yield return 0;
        }
        crt.NoiseX = 0f;
        crt.ScanLineTail = 2f;
        crt2.NoiseX = 0f;
        crt2.ScanLineTail = 2f;
        tank.isBreak = true;
        tank.walk(false);
        // isBreak stays set until the tank has walked past x -4.39; then the event ends.
        while(tank.transform.localPosition.x <= -4.39f)
        {
            yield return 0;
            Debug.Log("wait");
        }
        tank.isBreak = false;
        isEvent = false;
    }

    /// <summary>
    /// Each bought item is stored as '&lt;n&gt;' in NOADS and found here by its digit; those
    /// buttons are disabled and faded to half.
    /// </summary>
    public void purchaseTransitButtonDown()
    {
        backNumber = 4;
        string purchaseStr = PlayerPrefs.GetString("NOADS", "");
        for (int i = 0; i < 3; i++)
        {
            if (purchaseStr.IndexOf(i.ToString()) != -1)
            {
                purchaseButtons[i].GetComponent<Button>().interactable = false;
                fade(purchaseButtons[i], 1, 0.5f, 0);
            }
        }
        moveTo(testamentGroup, 2000, 1100, 0.5f, false, curve);
    }

    public void purchaseBackButtonDown()
    {
        backNumber = 1;
        moveTo(testamentGroup, 0, 1100, 0.5f, false, curve);
    }

    public void purchaseButtonDown(int num)
    {
        GameObject.FindWithTag("Purchaser").GetComponent<Purchaser>().BuyNonConsumable(num);
    }

    /// <summary>
    /// Appends '&lt;num&gt;', so buying 0 then 2 stores '&lt;0&gt;&lt;2&gt;'.
    /// </summary>
    public void purchaseComplete(int num)
    {
        purchaseButtons[num].GetComponent<Button>().interactable = false;
        fade(purchaseButtons[num], 1, 0.5f, 0);
        PlayerPrefs.SetString("NOADS", PlayerPrefs.GetString("NOADS", string.Empty) + "<" + num + ">");
        PlayerPrefs.Save();
        noads = true;
    }

    /// <summary>
    /// With ads off, the boost is granted straight after the effect; otherwise only when a reward
    /// movie is ready.
    /// </summary>
    public void boostWalkButtonDown()
    {
        if (noads)
        {
            StartCoroutine(boostRewardEffect(true));
        }
        else if (adfuri.isPreparedMovieReward())
        {
            StartCoroutine(boostRewardEffect());
        }
    }

    /// <summary>
    /// Plays three seconds of rising CRT noise on both cameras, then the reward, then three seconds
    /// of falling noise and fixed resting values. While the movie plays, isPauseAds keeps the
    /// resume from rerunning returnSetup. rewardCallBack('close') ends the wait, and a tap after
    /// one second also ends it and grants the boost.
    /// </summary>
    private IEnumerator boostRewardEffect(bool rewardNoads = false)
    {
        float duration = 3f;
        float noiseTime = 0f;
        float xValue = 1f;
        float rgbValue = 1f;
        CRT crt = Camera.main.GetComponent<CRT>();
        CRT crt2 = GameObject.FindWithTag("SubCamera").GetComponent<CRT>();

        sePlayer.clip = loadClip("boostNoise");
        sePlayer.Play();
        while (noiseTime < duration)
        {
            noiseTime += Time.deltaTime;
            crt.NoiseX = xValue * curve.Evaluate(noiseTime / duration);
            crt.RGBNoise = rgbValue * curve.Evaluate(noiseTime / duration);
            crt.SinNoiseScale = curve.Evaluate(noiseTime / duration);
            crt.ScanLineTail = 2 - 2 * curve.Evaluate(noiseTime / duration);
            crt.ScanLineSpeed = 1.7f + 5f * curve.Evaluate(noiseTime / duration);
            crt2.NoiseX = xValue * curve.Evaluate(noiseTime / duration);
            crt2.RGBNoise = rgbValue * curve.Evaluate(noiseTime / duration);
            crt2.SinNoiseScale = curve.Evaluate(noiseTime / duration);
            crt2.ScanLineTail = 2 - 2 * curve.Evaluate(noiseTime / duration);
            crt2.ScanLineSpeed = 1.7f + 5f * curve.Evaluate(noiseTime / duration);
            yield return 0;
        }

        sePlayer.Pause();
        isMovieReward = true;
        if (rewardNoads)
        {
            rewardCallBack("success");
            isMovieReward = false;
        }
        else
        {
            isPauseAds = true;
            GameObject.FindWithTag("Adfuri").GetComponent<AdfurikunMovieRewardUtility>().playMovieReward();
        }
        float time = 0f;
        while (isMovieReward)
        {
            time += Time.deltaTime;
            if (1 < time)
            {
                if (Input.GetMouseButtonDown(0) || touchPhase() == TouchPhase.Began)
                {
                    boostWalk();
                    isMovieReward = false;
                }
            }
            yield return 0;
        }
        sePlayer.UnPause();
        isPauseAds = false;
        noiseTime = 0f;
        while (noiseTime < duration)
        {
            noiseTime += Time.deltaTime;
            crt.NoiseX = xValue - xValue * curve.Evaluate(noiseTime / duration);
            crt.RGBNoise = rgbValue - rgbValue * curve.Evaluate(noiseTime / duration);
            crt.SinNoiseScale = 1 - curve.Evaluate(noiseTime / duration);
            crt.ScanLineTail = 2 * curve.Evaluate(noiseTime / duration);
            crt.ScanLineSpeed = 7.5f - 5f * curve.Evaluate(noiseTime / duration);
            crt2.NoiseX = xValue - xValue * curve.Evaluate(noiseTime / duration);
            crt2.RGBNoise = rgbValue - rgbValue * curve.Evaluate(noiseTime / duration);
            crt2.SinNoiseScale = 1 - curve.Evaluate(noiseTime / duration);
            crt2.ScanLineTail = 2 * curve.Evaluate(noiseTime / duration);
            crt2.ScanLineSpeed = 7.5f - 5f * curve.Evaluate(noiseTime / duration);
            yield return 0;
        }

        crt.NoiseX = 0;
        crt.RGBNoise = 0;
        crt.SinNoiseScale = 0f;
        crt.ScanLineTail = 2;
        crt.ScanLineSpeed = 2.5f;
        crt2.NoiseX = 0;
        crt2.RGBNoise = 0;
        crt2.SinNoiseScale = 0f;
        crt2.ScanLineTail = 2;
        crt2.ScanLineSpeed = 2.5f;
    }

    /// <summary>
    /// Sets the boost rather than adding to it: 120 seconds left becomes 600.
    /// </summary>
    private void boostWalk()
    {
        boostDuration = 10 * 60;

        PlayerPrefs.SetFloat("BOOST_DURATION", boostDuration);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 'success' grants the boost and 'close' ends boostRewardEffect's wait; 'failed' and any other
    /// string do nothing.
    /// </summary>
    public void rewardCallBack(string call = "")
    {
        switch (call)
        {
            case ("success"):
                boostWalk();
                break;
            case ("failed"):
                break;
            case ("close"):
                isMovieReward = false;
                break;
        }
    }
	/// <summary>
	/// Creates a new interstitial for each request, destroying the previous one only if it was
	/// shown.
	/// </summary>
	private  void requestInterstitial()
	{
        if (noads)
        {
            return;
        }
        string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";


			// Only a shown ad is destroyed before it is replaced.
			if(isInterstitialClose)
			{
                interstitial.Destroy();
			}
			interstitial = new InterstitialAd(adUnitId);

            // Load an interstitial ad
            AdRequest request = new AdRequest.Builder().Build();
            interstitial.LoadAd(request);
        isInterstitialClose = false;
        // Each new ad gets its own close handler.
        interstitial.OnAdClosed += new EventHandler<EventArgs>(interstitialClose);

	}
    /// <summary>
    /// Shows the ad if loaded, then half a second later requests the next.
    /// </summary>
    private IEnumerator showInterstitial()
    {
        if (!noads)
        {
            if (interstitial.IsLoaded())
            {
                isInterstitialClose = true;
                interstitial.Show();
            }


            yield return new WaitForSeconds(0.5f);
            requestInterstitial();
        }
    }
	/// <summary>
	/// Ends returnSetup's wait on the ad.
	/// </summary>
	private void interstitialClose(object sender,EventArgs args)
	{
        isInterstitial = false;
	}

    /// <summary>
    /// Sharing needs storage permission. Without it, this shows the settings panel when
    /// hasShouldShowRequestPermission is false, and otherwise the explain-then-ask flow, which
    /// shares once permission is granted.
    /// </summary>
    public void tweetButton()
    {
        if (!hasPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE))
        {
            if (!hasShouldShowRequestPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE))
            {
                shouldPermissionAlert("そーしゃる　きょうゆう　を　おこなう　には\nあぷり　の　けんげん　”すとれーじ”　の\nきょか　が　ひつよう　です");
            }
            else
            {
                StartCoroutine(permissionAlert(AndroidPermission.WRITE_EXTERNAL_STORAGE, "そーしゃる　きょうゆう　を　おこなう　には\nあぷり　の　けんげん　”すとれーじ”　の\nきょか　が　ひつよう　です"));
            }
        }
        else
        {
            StartCoroutine(tweetSetup());
        }
    }

    /// <summary>
    /// Shows the explanation for 5 seconds, then asks for the permission. A granted storage
    /// permission starts the screenshot share; a granted location serves the next weather fetch.
    /// </summary>
    private IEnumerator permissionAlert(AndroidPermission permission, string alertText)
    {
        GameObject alert = Instantiate(Resources.Load<GameObject>("Prefabs/permissionAlertPanel"));
        alert.transform.SetParent(GameObject.FindWithTag("Canvas").transform);
        alert.transform.localPosition = Vector2.zero;
        alert.transform.localScale = Vector2.one;
        alert.transform.SetAsLastSibling();
        alert.GetComponentInChildren<Text>().text = alertText;
        // isStop covers only the five seconds of explanation.
        isStop = true;

        yield return new WaitForSeconds(5);
        isStop = false;

        // Denial does nothing; the panel is removed right after the request is made.
        UniAndroidPermission.RequestPremission(permission, () => { if (permission == AndroidPermission.WRITE_EXTERNAL_STORAGE) StartCoroutine(tweetSetup()); }, () => { return; });

        Destroy(alert);
    }

    /// <summary>
    /// The panel stays until shouldButton, which opens settings on true and removes the panel
    /// either way.
    /// </summary>
    private void shouldPermissionAlert(string alertText)
    {
        shouldAlertPanel = Instantiate(Resources.Load<GameObject>("Prefabs/shouldPermissionAlertPanel"));
        shouldAlertPanel.transform.SetParent(GameObject.FindWithTag("Canvas").transform);
        shouldAlertPanel.transform.localPosition = Vector2.zero;
        shouldAlertPanel.transform.localScale = Vector2.one;
        shouldAlertPanel.transform.SetAsLastSibling();
        shouldAlertPanel.GetComponentInChildren<Text>().text = alertText;
        isStop = true;
    }

    public void shouldButton(bool boolean)
    {
        if (boolean)
        {
            goToSettings();
        }
        isStop = false;
        Destroy(shouldAlertPanel);
    }

    /// <summary>
    /// Hides the tank buttons and camera button at once so the screenshot leaves them out, captures
    /// and shares, then restores the earlier alpha. Once TWEET is set, the old file is deleted
    /// before capturing again.
    /// </summary>
    private IEnumerator tweetSetup()
    {
        CanvasGroup cg = tankButtonGroup.GetComponent<CanvasGroup>();
        float startAlpha = cg.alpha;
        fade(tankButtonGroup, startAlpha, 0, 0);
        fade(upCameraButton, 1, 0, 0);
        string imagePath = Application.persistentDataPath + "/screenShot.png";
        bool firstShare = true;
        if (PlayerPrefs.GetInt("TWEET", 0) != 0)
        {
            File.Delete(imagePath);
            firstShare = false;
        }
        yield return StartCoroutine(screenShot(imagePath));
        string[] urls = { "http://ios-app.example/", "http://android-app.example/" };
        string text = "#あめのふるほし\n【あいほん】" + urls[0] + " \n【あんどろ】" + urls[1];
        string url = string.Empty;
        Debug.Log(text);
        SocialConnector.SocialConnector.Share(text, url, imagePath);
        if (firstShare)
        {
            PlayerPrefs.SetInt("TWEET", 1);
            PlayerPrefs.Save();
        }
        fade(tankButtonGroup, 0, startAlpha, 0);
        fade(upCameraButton, 0, 1, 0);
    }

    /// <summary>
    /// Waits for the end of the frame so ReadPixels reads a finished image, then lowers the scale
    /// in 0.05 steps until the width is 1024 or less. Example: a width of 1440 stops near 0.7,
    /// giving 1008 pixels.
    /// </summary>
    private IEnumerator screenShot(string imagePath)
    {
        yield return new WaitForEndOfFrame();
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);

        float scale = 1f;
        while (Mathf.RoundToInt(Screen.width * scale) > 1024)
        {
            scale -= 0.05f;
        }

        TextureScale.Bilinear(tex, Mathf.RoundToInt(Screen.width * scale), Mathf.RoundToInt(Screen.height * scale));
        tex.Apply();

        byte[] pngData = tex.EncodeToPNG();
        Destroy(tex);
        File.WriteAllBytes(imagePath, pngData);
    }

    /// <summary>
    /// On pause during a walk outside smog, schedules a notice for when the walk should end, and
    /// always saves pauseTime. On resume, returnSetup runs again unless the pause came from an ad
    /// and lasted 60 seconds or less. Pending notices are cancelled on resume.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (isTank == 0 && isWeather != 0)
            {
                bool notify = true;
                // Boost walks at double speed. If the walk ends under boost (mainDuration < 2 *
                // boost), it takes mainDuration / 2. Otherwise boost covers 2 * boost of walk in
                // boost seconds and the rest runs normally, giving mainDuration - boost. Example:
                // 1000 and 300 give 700; 400 and 300 give 200.
                float walkEndSeconds = mainDuration < boostDuration * 2 ? mainDuration / 2 : mainDuration - boostDuration;
                // After rain, only a walk that ends before the smog (70 minutes after the rain
                // stopped) is announced.
                if(isWeather == 3)
                {
                    TimeSpan rainSpan = UnbiasedTime.Instance.Now() - rainStopTime;
                    notify = walkEndSeconds <= 70f * 60 - (float)rainSpan.TotalSeconds;
                }
                if (notify)
                {
                    if (3 <= testamentCount)
                    {
                        push("こわれました", Mathf.FloorToInt(walkEndSeconds), 4586322, "あめのふるほし", "こわれました");
                    }
                    else
                    {
                        push("ざんがい　が　あります", Mathf.FloorToInt(walkEndSeconds), 4586322, "あめのふるほし", "ざんがい　が　あります");
                    }
                }
            }
            pauseTime = UnbiasedTime.Instance.Now();
            PlayerPrefs.SetString("PAUSE_TIME", pauseTime.ToString());
            PlayerPrefs.Save();
            pause = true;
        }
        else
        {
            if (pause)
            {
                if (isPauseAds)
                {
                    isPauseAds = false;
                    if (60 < (UnbiasedTime.Instance.Now() - pauseTime).TotalSeconds)
                    {
                        StartCoroutine(returnSetup());
                    }
                }
                else
                {
                    StartCoroutine(returnSetup());
                }
                pause = false;
            }
            cancelPush();
        }
    }

    /// <summary>
    /// Does the same notice and time save as a pause, since a quit gets no resume.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (isTank == 0 && isWeather != 0)
        {
            bool notify = true;
            float walkEndSeconds = mainDuration < boostDuration * 2 ? mainDuration / 2 : mainDuration - boostDuration;
            if (isWeather == 3)
            {
                TimeSpan rainSpan = UnbiasedTime.Instance.Now() - rainStopTime;
                notify = walkEndSeconds <= 70f * 60 - (float)rainSpan.TotalSeconds;
            }
            if (notify)
            {
                if (3 <= testamentCount)
                {
                    push("こわれました", Mathf.FloorToInt(walkEndSeconds), 4586322, "あめのふるほし", "こわれました");
                }
                else
                {
                    push("ざんがい　が　あります", Mathf.FloorToInt(walkEndSeconds), 4586322, "あめのふるほし", "ざんがい　が　あります");
                }
            }
        }
        pauseTime = UnbiasedTime.Instance.Now();
        PlayerPrefs.SetString("PAUSE_TIME", pauseTime.ToString());
        PlayerPrefs.Save();
    }
}
