// Stand-in for the SimpleJSON library: read-only nodes over System.Text.Json; a missing node reads as 0, "" and empty.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement e;

        private JSONNode(JsonElement e)
        {
            this.e = e;
        }

        public static JSONNode Parse(string text)
        {
            return new JSONNode(JsonDocument.Parse(text).RootElement);
        }

        /// <summary>
        /// Indexers here only read; the SimpleJSON library's indexers also set values and add keys.
        /// </summary>
        public JSONNode this[string key] => new JSONNode(e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out JsonElement v) ? v : default);

        public JSONNode this[int index] => new JSONNode(index >= 0 && index < Count ? e[index] : default);

        public int Count => e.ValueKind == JsonValueKind.Array ? e.GetArrayLength() : 0;

        public string Value => e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Undefined ? "" : e.GetRawText();

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
    }
}
