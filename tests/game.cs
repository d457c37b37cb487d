// One launch of the game in the example's scene, driven as the example drives it, on the device
// state, prefs, store and forecast places that the test makes.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using NCMB;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The builder methods return this, so a test chains them and ends with launch; the constructor
/// resets statics that every game shares.
/// </summary>
public class game
{
    /// <summary>
    /// All three places sit at lat 35, lon 139, so whichever one forecast last wrote is the one the
    /// server finds; only rainy has a rain volume.
    /// </summary>
    public const string rainy = "{\"name\":\"Ame\",\"lat\":35,\"lon\":139,\"id\":500,\"main\":\"Rain\",\"rain\":3.5}";
    public const string snowy = "{\"name\":\"Yuki\",\"lat\":35,\"lon\":139,\"id\":601,\"main\":\"Snow\"}";
    public const string clear = "{\"name\":\"Hare\",\"lat\":35,\"lon\":139,\"id\":800,\"main\":\"Clear\"}";
    /// <summary>
    /// The server rereads this file on every request, so forecast can change the weather in the
    /// middle of a test.
    /// </summary>
    private static readonly string places = Path.Combine(Path.GetTempPath(), "planet-places-" + Environment.ProcessId + ".json");
    public static readonly DateTime start = new DateTime(2026, 6, 1, 12, 0, 0);
    public host phone;
    public readonly string dir = Directory.CreateTempSubdirectory("planet-test").FullName;

    static game()
    {
        // An empty array makes the server answer 404 until a place is written.
        File.WriteAllText(places, "[]");
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + forecastServer.start(places));
    }

    public game(string place = rainy)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        forecast(place);
        Application.persistentDataPath = dir;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        NCMBSettings.storePath = Path.Combine(dir, "ncmb.json");
        NCMBSettings.answering = true;
        Input.location = new LocationService();
        UniAndroidPermission.granted.Clear();
        UniAndroidPermission.canAskAgain = true;
        UniAndroidPermission.userAllows = true;
        LocalNotification.scheduled.Clear();
        Screen.width = 1080;
        Engine.clock = start;
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// An empty place writes [], which the server answers with 404.
    /// </summary>
    public void forecast(string place) => File.WriteAllText(places, "[" + place + "]");

    /// <summary>Saved prefs for the next launch; a walk whose weather was fetched now.</summary>
    public game walking(float seconds, int count = 0, int weather = 1)
    {
        PlayerPrefs.SetInt("LEVEL", 3);
        PlayerPrefs.SetInt("ISTANK", 0);
        PlayerPrefs.SetInt("COUNT", count);
        PlayerPrefs.SetInt("IS_WEATHER", weather);
        PlayerPrefs.SetFloat("MAIN_DURATION", seconds);
        // A fetch time equal to the clock makes IS_WEATHER count as fresh, so launch restores it
        // without fetching.
        PlayerPrefs.SetString("WEATHER_GET_TIME", Engine.clock.ToString());
        PlayerPrefs.SetString("PAUSE_TIME", Engine.clock.ToString());
        return this;
    }

    public game pref(string key, object value)
    {
        // Values other than int or float are cast to string, so floats must be passed as float, as
        // (float)boost does.
        if (value is int i) PlayerPrefs.SetInt(key, i);
        else if (value is float f) PlayerPrefs.SetFloat(key, f);
        else PlayerPrefs.SetString(key, (string)value);
        return this;
    }

    /// <summary>A store of testament messages numbered as given.</summary>
    public game store(params (int number, string voice)[] messages)
    {
        // Voices go between quotes unescaped, so they must hold no quote or backslash; every
        // message gets id 7.
        File.WriteAllText(NCMBSettings.storePath, "{\"testament\":[" + string.Join(",", messages.Select(m =>
            "{\"number\":" + m.number + ",\"voice\":\"" + m.voice + "\",\"id\":7}")) + "]}");
        return this;
    }

    /// <summary>Launches with the prefs as saved, and waits out the loading screen.</summary>
    public game launch(float wait = 3)
    {
        // Saving before the host is made lets the launch read the prefs set since construction.
        PlayerPrefs.Save();
        phone = new host();
        Engine.run(wait);
        return this;
    }

    /// <summary>
    /// Needs launch first, since phone is null before it; the returned texts are joined in order.
    /// </summary>
    public string run(params string[] lines) => string.Concat(lines.Select(l => phone.command(l)));

    public string screen => host.show();

    public bool shows(string line) => screen.Split('\n').Contains(line);
}
