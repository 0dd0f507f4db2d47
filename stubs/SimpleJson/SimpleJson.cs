// Stand-in for the rest of the vendored SimpleJson library (its IJsonSerializerStrategy is in
// src/SimpleJson): the parser that the component calls, handing on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
    public class JsonObject : Dictionary<string, object>
    {
    }

    public class JsonArray : List<object>
    {
    }

    public static class SimpleJson
    {
        /// <summary>
        /// Gives a JsonObject, JsonArray, string, long, double, bool or null; strings stay strings.
        /// </summary>
        public static object DeserializeObject(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToSimple(JToken.ReadFrom(reader));
            }
        }

        private static object ToSimple(JToken token)
        {
            switch (token)
            {
                case JObject jsonObject:
                    var result = new JsonObject();
                    foreach (var property in jsonObject.Properties())
                    {
                        result[property.Name] = ToSimple(property.Value);
                    }

                    return result;
                case JArray jsonArray:
                    var array = new JsonArray();
                    foreach (var item in jsonArray)
                    {
                        array.Add(ToSimple(item));
                    }

                    return array;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
