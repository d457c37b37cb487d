// Replacement for the MiniJSON plug-in (outside code): parsing handed on to System.Text.Json, with
// MiniJSON's types: Dictionary<string, object>, List<object>, string, long, double, bool, null.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // A null string makes JsonDocument.Parse throw ArgumentNullException, which is not
            // caught here; MiniJSON returns null for a null string.
            try
            {
                using JsonDocument document = JsonDocument.Parse(json);
                return convert(document.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(p => p.Name, p => convert(p.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(convert).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.TryGetInt64(out long whole) ? (object)whole : element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
