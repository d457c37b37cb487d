// The host's part: what the engine and the phone do. Typed lines stand in for taps and for the
// phone's state; the engine stand-in's frame loop runs one frame after each line.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using NCMB;
using UnityEngine;
using UnityEngine.UI;

public class host
{
    // Called by the plug-ins, not by buttons: the store's answer can't be typed.
    private static readonly string[] callbacks = { "purchaseComplete", "rewardCallBack", "debrisStop", "tankBreakEvent", "theEnd", "bgmStop", "send" };
    public readonly planetScript planet;
    public readonly keybordScript keybord;

    /// <summary>Launches the app: a new scene with the saved prefs read back.</summary>
    public host()
    {
        // Parsing typed numbers with the invariant culture reads "." as the decimal point on any
        // machine, so "35.68" gives 35.68 and not 3568, and Convert.ChangeType in handler follows
        // the same rule.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.launch();
        // The GPS is set up before the scene is built and before the first frame, with a fix at
        // "35.68 139.76" when LOCATION is not set.
        location(Environment.GetEnvironmentVariable("LOCATION") ?? "35.68 139.76");
        planet = scene.build();
        // Only scene.build tags an object "Keybord", so this finds the keyboard that build just
        // made.
        keybord = GameObject.FindWithTag("Keybord").GetComponent<keybordScript>();
        // One frame runs before the first typed line, so the new scene is already running when the
        // first command arrives.
        Engine.frame();
    }

    public string command(string line)
    {
        // The line splits into at most two parts, the command and everything after it: "key good
        // night" gives "key" and "good night". A blank line gives no words and returns without
        // running a frame.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string arg = words.Length > 1 ? words[1] : "";
        string output = "";
        switch (words[0])
        {
            // wait returns at once, without the single frame that most other commands get at the
            // end.
            case "wait":
                Engine.run(float.Parse(arg));
                return "";
            case "tap":
                Input.tap();
                break;
            case "escape":
                Input.pressKey(KeyCode.Escape);
                break;
            case "hold":
                // Any argument but "left" means the right arrow, so "hold x" holds the right
                // arrow.
                Input.pressKey(arg == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow);
                break;
            case "release":
                Input.releaseKey(arg == "left" ? KeyCode.LeftArrow : KeyCode.RightArrow);
                break;
            case "away":
                // The app sees a pause, then a resume after the clock has jumped: "away 3600"
                // moves the clock one hour forward while it is paused.
                Engine.pause(true);
                Engine.clock = Engine.clock.AddSeconds(double.Parse(arg));
                Engine.pause(false);
                break;
            // quit also skips the frame. Program's loop then stops on Engine.quitting.
            case "quit":
                Application.Quit();
                return "";
            case "network":
                // Any argument but "off" turns the network back on.
                Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "location":
                location(arg);
                break;
            case "permission":
                // "allow" grants and can ask again. "never" refuses and can't ask again. Any other
                // word refuses once, but the app may ask again.
                UniAndroidPermission.userAllows = arg == "allow";
                UniAndroidPermission.canAskAgain = arg != "never";
                break;
            case "store":
                // Only "hang" keeps the store from answering; any other argument makes it answer
                // again.
                NCMBSettings.answering = arg != "hang";
                break;
            case "key":
                // Each character is its own key press, spaces included. "key a@b" types a line
                // break in the middle, because the keyboard stores a line break as "@".
                foreach (char c in arg)
                {
                    keybord.keyButtonDown(c.ToString());
                }
                break;
            case "newline":
                keybord.newLineButtonDown();
                break;
            case "delete":
                keybord.deleteButtonDown();
                break;
            case "send":
                keybord.sendButtonDown();
                break;
            case "show":
                output = show();
                break;
            // Any other word is taken as the name of a planetScript handler.
            default:
                output = handler(words[0], arg);
                break;
        }
        Engine.frame();
        return output;
    }

    /// <summary>"LAT LON": enabled there; "off": not permitted; "failing"; "timeout": no fix comes.</summary>
    private static void location(string arg)
    {
        LocationService gps = Input.location;
        gps.isEnabledByUser = arg != "off";
        // "failing" starts the service as Failed and "timeout" leaves it Initializing. "off" and a
        // "LAT LON" pair start it Running, but "off" also turns it off for the user.
        gps.startsAs = arg == "failing" ? LocationServiceStatus.Failed : arg == "timeout" ? LocationServiceStatus.Initializing : LocationServiceStatus.Running;
        if (arg == "off")
        {
            // Only "off" takes the fine-location permission away, and only a coordinate pair
            // grants it. "failing" and "timeout" leave both the permission and the last
            // coordinates as they were.
            UniAndroidPermission.granted.Remove(AndroidPermission.ACCESS_FINE_LOCATION);
        }
        string[] place = arg.Split(' ');
        if (place.Length == 2)
        {
            gps.lastData.latitude = float.Parse(place[0]);
            gps.lastData.longitude = float.Parse(place[1]);
            UniAndroidPermission.granted.Add(AndroidPermission.ACCESS_FINE_LOCATION);
        }
    }

    /// <summary>A button of planetScript: its public handler by name, with its argument.</summary>
    private string handler(string name, string arg)
    {
        // DeclaredOnly limits the names to planetScript's own methods, so methods inherited from
        // publicAction, such as fade or push, can't be typed.
        MethodInfo method = typeof(planetScript).GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        // The plug-ins' callbacks are turned away with the same message as an unknown name.
        if (method == null || callbacks.Contains(name))
        {
            return "no such line: " + name + "\n";
        }
        // Every parameter gets the same whole argument, converted to its type: "foo 2" passes 2 to
        // a method with one int parameter. An empty argument passes each parameter's default value
        // instead.
        object[] args = method.GetParameters().Select(p => arg == "" ? p.DefaultValue : Convert.ChangeType(arg, p.ParameterType)).ToArray();
        try
        {
            method.Invoke(planet, args);
        }
        catch (TargetInvocationException e)
        {
            // An exception inside the handler is logged and not thrown on, so the loop goes on and
            // the frame after it still runs.
            Debug.Log(e.InnerException);
        }
        return "";
    }

    // Shown: on the screen's part of the canvas, and no scale 0 or alpha 0 on the way up.
    private static bool shown(GameObject go)
    {
        // The scene parks hidden groups at y 1100 or x ±2000, and anything 1000 or more from the
        // centre on either axis counts as off the screen.
        if (Math.Abs(go.transform.position.x) >= 1000 || Math.Abs(go.transform.position.y) >= 1000)
        {
            return false;
        }
        // The walk goes up to the root. A zero x or y scale, or a CanvasGroup at alpha 0, on the
        // object or on any parent hides it: the alpha 0 of tankButtonGroup hides all three of its
        // buttons.
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (t.localScale.x == 0 || t.localScale.y == 0 || (group != null && group.alpha == 0))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>What is on the screen: each shown Text, the shown buttons, and the saved prefs.</summary>
    public static string show()
    {
        StringBuilder screen = new StringBuilder();
        // Empty texts are skipped, and line breaks print as " / " so each text stays on one output
        // line.
        foreach (Text t in Engine.all<Text>().Where(t => t.text != "" && shown(t.gameObject)))
        {
            screen.AppendLine("text " + t.gameObject.name + ": " + t.text.Replace("\n", " / "));
        }
        foreach (Button b in Engine.all<Button>().Where(b => shown(b.gameObject)))
        {
            screen.AppendLine("button " + b.gameObject.name + (b.interactable ? "" : " (disabled)"));
        }
        AudioSource bgm = Engine.all<AudioSource>().FirstOrDefault(a => a.gameObject.name == "bgmPlayer");
        // The clip's name is printed only while bgmPlayer is playing; otherwise "none".
        screen.AppendLine("music: " + (bgm?.isPlaying == true ? bgm.clip?.name : "none"));
        // The prefs are sorted by key, so two shows of the same state print the same lines.
        foreach (var pref in PlayerPrefs.all().OrderBy(p => p.Key))
        {
            screen.AppendLine("pref " + pref.Key + " = " + pref.Value);
        }
        return screen.ToString();
    }
}
