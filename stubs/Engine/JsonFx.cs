// Stand-in for the JsonFx.Json 1.x plug-in (on no package registry): its reader and writer, handing the work to
// Newtonsoft.Json. Objects come back as Dictionary<string, object>, arrays as object[], whole numbers as int (long
// when too large); strings stay strings, and empty text gives null.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
    public class JsonReader
    {
        private readonly string text_;

        public JsonReader(string text)
        {
            text_ = text;
        }

        public T Deserialize<T>()
        {
            return Deserialize<T>(text_);
        }

        public static T Deserialize<T>(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return default(T);
            }
            JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
            return (T)plain(JToken.ReadFrom(reader));
        }

        private static object plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => plain(p.Value));
                case JTokenType.Array:
                    return token.Select(plain).ToArray();
                case JTokenType.Integer:
                    long number = token.Value<long>();
                    return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
