// Stand-in for the Unity engine's runtime services (the engine can't run here): time, input, the
// device's location, the application, saved prefs, resources, the log and web requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        public static int width = 1080;
        public static int height = 1920;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum KeyCode { Escape, RightArrow, LeftArrow }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static bool tapped;
        public static LocationService location = new LocationService();

        public static void pressKey(KeyCode key) => down.Add(key);
        public static void releaseKey(KeyCode key) => up.Add(key);
        /// <summary>A tap: the mouse button and a touch begin in this frame.</summary>
        public static void tap() => tapped = true;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => tapped && button == 0;
        public static int touchCount => tapped ? 1 : 0;
        /// <summary>
        /// The index is ignored, and the touch carries only a phase, which is always Began; Unity's
        /// touches also carry a position and a finger id.
        /// </summary>
        public static Touch GetTouch(int index) => new Touch { phase = TouchPhase.Began };

        // One-frame input ends with the frame.
        internal static void clear()
        {
            down.Clear();
            up.Clear();
            tapped = false;
        }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
        public float altitude;
        public float horizontalAccuracy;
        public double timestamp;
    }

    /// <summary>The device's GPS as the host sets it: on or off, and the state a start leads to.</summary>
    public class LocationService
    {
        public bool isEnabledByUser = true;
        public LocationServiceStatus status = LocationServiceStatus.Stopped;
        public LocationInfo lastData;
        /// <summary>Running, Failed, or Initializing for a fix that never comes.</summary>
        public LocationServiceStatus startsAs = LocationServiceStatus.Running;

        public void Start(float desiredAccuracy, float updateDistance)
        {
            // The status jumps straight to startsAs and the arguments are ignored; Unity passes
            // through Initializing before Running and fills lastData with a fix, whereas here only
            // the timestamp changes.
            status = startsAs;
            lastData.timestamp = (Engine.clock - DateTime.UnixEpoch).TotalSeconds;
        }

        public void Stop()
        {
            status = LocationServiceStatus.Stopped;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.GetFullPath("save");

        public static void Quit()
        {
            Engine.quit();
        }
    }

    /// <summary>Saved prefs: Save() writes them to a file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private class Saved
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Saved prefs = new Saved();
        private static string file => Path.Combine(Application.persistentDataPath, "prefs.json");

        public static IEnumerable<KeyValuePair<string, object>> all()
        {
            foreach (var p in prefs.ints) yield return new KeyValuePair<string, object>(p.Key, p.Value);
            foreach (var p in prefs.floats) yield return new KeyValuePair<string, object>(p.Key, p.Value);
            foreach (var p in prefs.strings) yield return new KeyValuePair<string, object>(p.Key, p.Value);
        }

        internal static void load()
        {
            prefs = File.Exists(file) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(file)) : new Saved();
        }

        public static int GetInt(string key, int defaultValue = 0) => prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            prefs.ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            prefs.floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            prefs.strings[key] = value;
        }

        public static void DeleteKey(string key)
        {
            prefs.ints.Remove(key);
            prefs.floats.Remove(key);
            prefs.strings.Remove(key);
        }

        public static void DeleteAll()
        {
            prefs = new Saved();
        }

        /// <summary>
        /// Only Save writes the file and launch reads it back, so unsaved changes are gone at the
        /// next launch; Unity also writes the prefs when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>
    /// Text from src/Resources/&lt;path&gt;.txt, a silent clip for every Audio/ path (audio is art),
    /// and the prefabs that the host put under a path.
    /// </summary>
    public static class Resources
    {
        public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
                // Only a .txt file is found, and trailing line breaks are cut off; Unity's
                // TextAsset keeps the file's text whole and loads other text extensions too.
                return File.Exists(file) ? new TextAsset { name = path, text = File.ReadAllText(file).TrimEnd('\r', '\n') } as T : null;
            }
            if (typeof(T) == typeof(AudioClip) && path.StartsWith("Audio/"))
            {
                return new AudioClip { name = path.Substring(path.LastIndexOf('/') + 1) } as T;
            }
            if (typeof(T) == typeof(GameObject) && prefabs.TryGetValue(path, out GameObject prefab))
            {
                return prefab as T;
            }
            return null;
        }
    }

    /// <summary>A web request: a real HTTP GET, done before the constructor returns.</summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string text = string.Empty;
        public string error;
        public bool isDone;

        public WWW(string url)
        {
            try
            {
                HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult();
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        public void Dispose()
        {
        }
    }
}
