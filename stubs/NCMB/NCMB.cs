// Replacement for the NCMB hosted data store and its SDK (the server can't be had): real queries
// over objects kept in a JSON file, {"className": [{key: value, ...}, ...]}. A store that can't be
// read or written answers with an NCMBException; one that is not answering (the host's setting)
// never calls back, as a server that hangs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace NCMB
{
    public class NCMBException : Exception
    {
        public NCMBException(Exception inner) : base("NCMB store: " + inner.Message, inner)
        {
        }
    }

    public static class NCMBSettings
    {
        public static string storePath = Environment.GetEnvironmentVariable("NCMB_STORE")
            ?? Path.Combine(UnityEngine.Application.persistentDataPath, "ncmb.json");
        public static bool answering = true;

        internal static Dictionary<string, List<Dictionary<string, object>>> read()
        {
            if (!File.Exists(storePath))
            {
                return new Dictionary<string, List<Dictionary<string, object>>>();
            }
            var store = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(storePath))
                ?? throw new InvalidDataException("the store file is not JSON");
            return store.ToDictionary(c => c.Key, c => ((List<object>)c.Value).Cast<Dictionary<string, object>>().ToList());
        }

        internal static void write(Dictionary<string, List<Dictionary<string, object>>> store)
        {
            File.WriteAllText(storePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
    }

    public class NCMBObject
    {
        internal readonly string className;
        internal Dictionary<string, object> fields = new Dictionary<string, object>();

        public NCMBObject(string className)
        {
            this.className = className;
        }

        public object this[string key]
        {
            get { return fields[key]; }
            set { fields[key] = value; }
        }

        public void Add(string key, object value)
        {
            fields.Add(key, value);
        }

        public void SaveAsync(Action<NCMBException> callback)
        {
            if (!NCMBSettings.answering)
            {
                return;
            }
            try
            {
                var store = NCMBSettings.read();
                if (!store.ContainsKey(className))
                {
                    store[className] = new List<Dictionary<string, object>>();
                }
                // Each save appends a new record and sets no objectId, so saving one object twice
                // stores it twice; the NCMB SDK gives a saved object an objectId and updates it in
                // place on the next save.
                store[className].Add(fields);
                NCMBSettings.write(store);
            }
            catch (Exception e)
            {
                callback(new NCMBException(e));
                return;
            }
            // The callback runs before SaveAsync returns, unlike the SDK, which calls back once
            // the server has answered.
            callback(null);
        }
    }

    public class NCMBQuery<T> where T : NCMBObject
    {
        private readonly string className;
        private readonly List<Func<Dictionary<string, object>, bool>> conditions = new List<Func<Dictionary<string, object>, bool>>();
        private string descendingKey;
        public int Limit = 100;

        public NCMBQuery(string className)
        {
            this.className = className;
        }

        public void OrderByDescending(string key) => descendingKey = key;

        public void WhereEqualTo(string key, object value) => conditions.Add(o => o.ContainsKey(key) && compare(o[key], value) == 0);

        public void WhereGreaterThan(string key, object value) => conditions.Add(o => o.ContainsKey(key) && compare(o[key], value) > 0);

        public void WhereLessThan(string key, object value) => conditions.Add(o => o.ContainsKey(key) && compare(o[key], value) < 0);

        // Numbers compare as numbers, anything else as text.
        private static int compare(object a, object b)
        {
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            return string.CompareOrdinal(a?.ToString(), b?.ToString());
        }

        public void FindAsync(Action<List<T>, NCMBException> callback)
        {
            if (!NCMBSettings.answering)
            {
                return;
            }
            List<Dictionary<string, object>> found;
            try
            {
                var store = NCMBSettings.read();
                found = (store.TryGetValue(className, out var objects) ? objects : new List<Dictionary<string, object>>())
                    .Where(o => conditions.All(c => c(o))).ToList();
            }
            catch (Exception e)
            {
                callback(null, new NCMBException(e));
                return;
            }
            if (descendingKey != null)
            {
                found.Sort((a, b) => compare(b.GetValueOrDefault(descendingKey), a.GetValueOrDefault(descendingKey)));
            }
            callback(found.Take(Limit).Select(o => (T)new NCMBObject(className) { fields = o }).ToList(), null);
        }
    }
}
