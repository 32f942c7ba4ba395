// Stand-in for the Facebook SDK for Unity 6.x namespace Facebook: HttpMethod, and Facebook.MiniJSON.Json.Deserialize (JSON text to
// Dictionary<string, object> / List<object> / string / long / double / bool / null; null for text that is not JSON).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public enum HttpMethod { GET, POST, DELETE }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    return Plain(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return ((JArray)token).Select(Plain).ToList();
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return ((JValue)token).Value;
            }
        }
    }
}
