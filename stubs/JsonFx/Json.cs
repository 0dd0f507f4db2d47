// Stand-in for the game's JsonFx JSON writer: writes a walker's tokens as compact JSON through
// Newtonsoft.Json, which escapes strings and writes numbers in the invariant culture.
using System;
using System.Globalization;
using System.IO;
using JsonFx.Model;
using JsonFx.Serialization;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonNameAttribute : Attribute
    {
        public JsonNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class JsonWriter
    {
        public string Write(object value)
        {
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (var writer = new JsonTextWriter(text))
                {
                    foreach (var token in GetWalker().GetTokens(value))
                    {
                        switch (token.Type)
                        {
                            case TokenType.ObjectBegin:
                                writer.WriteStartObject();
                                break;
                            case TokenType.ObjectEnd:
                                writer.WriteEndObject();
                                break;
                            case TokenType.ArrayBegin:
                                writer.WriteStartArray();
                                break;
                            case TokenType.ArrayEnd:
                                writer.WriteEndArray();
                                break;
                            case TokenType.Property:
                                writer.WritePropertyName((string)token.Value);
                                break;
                            default:
                                writer.WriteValue(token.Value);
                                break;
                        }
                    }
                }

                return text.ToString();
            }
        }

        /// <summary>
        /// Names members by their own names.
        /// </summary>
        protected virtual IObjectWalker GetWalker()
        {
            return new ModelWalker(new DataWriterSettings(null));
        }
    }
}
