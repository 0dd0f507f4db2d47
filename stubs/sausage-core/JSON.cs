// Stand-in for the game's dwd.core JSON (assembly sausage-core), handing on to Newtonsoft.Json.
// Objects and arrays read into object-typed places become plain dictionaries and lists.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dwd.core.data.JSON
{
    public static class JSON
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters = { new PlainObjectConverter() }
        };

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static string ToJSON(object value, bool indented)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
        }

        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(System.Type objectType)
            {
                return objectType == typeof(object);
            }

            public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ToPlain(JToken.Load(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new System.NotSupportedException();
            }

            private static object ToPlain(JToken token)
            {
                switch (token)
                {
                    case JObject jsonObject:
                        return jsonObject.Properties().ToDictionary(property => property.Name, property => ToPlain(property.Value));
                    case JArray jsonArray:
                        return jsonArray.Select(ToPlain).ToList();
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}
