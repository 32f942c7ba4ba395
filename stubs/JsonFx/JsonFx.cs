// Stand-in for JsonFx.Json (JsonFx 1.x for Unity): JsonReader, JsonWriter, JsonIgnoreAttribute and its two exceptions, handing
// on to Newtonsoft.Json with JsonFx's habits: public fields and public properties that have a getter and a setter (of any
// access) are written and read, members marked [JsonIgnore] are skipped, enums go by name, a member read replaces the value
// the constructor put there, and a value read into `object` becomes Dictionary<string, object> / object[] / string / int /
// long / double / bool / null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class JsonIgnoreAttribute : Attribute { }

    /// <summary>
    /// This stub's exception derives straight from Exception and holds only a message and the inner
    /// exception. JsonFx's derives from JsonSerializationException, an InvalidOperationException,
    /// and also records the index in the input where reading failed.
    /// </summary>
    public class JsonDeserializationException : Exception
    {
        public JsonDeserializationException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonTypeCoercionException : ArgumentException
    {
        public JsonTypeCoercionException(string message, Exception inner) : base(message, inner) { }
    }

    public class JsonReader
    {
        readonly string input;

        public JsonReader(string input) { this.input = input; }

        public T Deserialize<T>()
        {
            if (string.IsNullOrWhiteSpace(input)) return default(T);
            try
            {
                using (var reader = new JsonTextReader(new StringReader(input)))
                    return JsonFxSettings.Serializer.Deserialize<T>(reader);
            }
            catch (JsonReaderException e) { throw new JsonDeserializationException(e.Message, e); }
            catch (Exception e) when (e is JsonSerializationException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw new JsonTypeCoercionException(e.Message, e);
            }
        }

        public static T Deserialize<T>(string value) { return new JsonReader(value).Deserialize<T>(); }
    }

    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            var text = new StringWriter();
            JsonFxSettings.Serializer.Serialize(text, value);
            return text.ToString();
        }
    }

    static class JsonFxSettings
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Resolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter(), new PlainObjectConverter() },
        });

        class Resolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var kept = new List<JsonProperty>();
                foreach (JsonProperty p in base.CreateProperties(type, memberSerialization))
                {
                    MemberInfo member = (p.DeclaringType ?? type).GetMember(p.UnderlyingName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .FirstOrDefault(m => m is FieldInfo || m is PropertyInfo);
                    if (member == null || member.IsDefined(typeof(JsonIgnoreAttribute), true)) continue;
                    if (member is PropertyInfo property)
                    {
                        if (property.GetSetMethod(true) == null) continue;
                        p.Writable = true;
                    }
                    kept.Add(p);
                }
                return kept;
            }
        }

        /// <summary>What JSON read into a member of type object becomes.</summary>
        class PlainObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
            public override bool CanWrite { get { return false; } }
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return Plain(JToken.Load(reader));
            }

            static object Plain(JToken token)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        var dictionary = new Dictionary<string, object>();
                        foreach (JProperty p in ((JObject)token).Properties()) dictionary[p.Name] = Plain(p.Value);
                        return dictionary;
                    // This stub always gives an object[] for an array. JsonFx instead builds a
                    // typed array, such as int[] or string[], when every item has the same type.
                    case JTokenType.Array: return ((JArray)token).Select(Plain).ToArray();
                    case JTokenType.Integer:
                        object n = ((JValue)token).Value;
                        if (n is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
                        return n;
                    case JTokenType.Null: case JTokenType.Undefined: return null;
                    default: return ((JValue)token).Value;
                }
            }
        }
    }
}
