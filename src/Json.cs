/*
 * Turns game objects into JSON for outgoing messages and reads named values off objects whose
 * types are only known at runtime. GetJsonField looks a key up in a dictionary, or by reflection
 * finds a public field or property, matching first by its JsonName attribute and then by member
 * name. Localize turns a text id into display text through a shared cache. Json.ToJson writes
 * through one shared DwdJsonWriter and falls back to a second serializer on any exception. The
 * tokenizer classes emit tokens for attributes, DateTime, localizable text and generic tuples,
 * calling back into the walker for nested values.
 */
namespace DeckTracker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using dwd.core.attributes;
    using dwd.core.data.JSON;
    using dwd.core.localization;
    using JsonFx.Json;
    using JsonFx.Model;
    using JsonFx.Serialization;
    using JsonFx.Serialization.GraphCycles;
    using JsonFx.Serialization.Resolvers;

    public static class JsonExtensions
    {
        /// <summary>
        /// Maps text id to localized string for the whole process. Entries are never removed, so
        /// the first text produced for an id is returned from then on.
        /// </summary>
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>(8192);
        /// <summary>
        /// Resolved on the first reflection lookup and reused by later calls.
        /// </summary>
        private static Type nameType;
        private static PropertyInfo namePropertyInfo;

        public static T GetJsonField<T>(this object obj, string name)
        {
            // A missing key yields default(T). A present value of another type throws
            // InvalidCastException here, because this cast is outside the try block.
            if (obj is IDictionary<string, object> dictionary)
            {
                if (!dictionary.TryGetValue(name, out var found))
                {
                    return default;
                }

                return (T)found;
            }

            try
            {
                if (nameType == null)
                {
                    // Loaded by name with throwOnError set to true. If the type can't be found,
                    // the exception goes to the catch below, which logs it and returns default.
                    nameType = Type.GetType("JsonFx.Json.JsonNameAttribute,JsonFx", true);
                }

                if (namePropertyInfo == null)
                {
                    namePropertyInfo = nameType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                }

                var fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
                // An attribute-name match wins over a plain member-name match. For example, a
                // field displayId tagged JsonName("id") is chosen for "id" ahead of a field
                // literally named id.
                var field = fields.FirstOrDefault(f => f.GetCustomAttributes(nameType, true).Any(a => (string)namePropertyInfo.GetValue(a, null) == name)) ?? fields.FirstOrDefault(f => f.Name == name);
                if (field != null)
                {
                    return (T)field.GetValue(obj);
                }

                // Properties are searched only when no field matched, using the same two-step
                // rule.
                var properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                var property = properties.FirstOrDefault(p => p.GetCustomAttributes(nameType, true).Any(a => (string)namePropertyInfo.GetValue(a, null) == name)) ?? properties.FirstOrDefault(p => p.Name == name);
                // When no property matches, the result is null, which is the default for a
                // reference T. For a value type T the unboxing throws, and the catch returns
                // default.
                return (T)property?.GetValue(obj, new object[0]);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                return default;
            }
        }

        public static string Localize(this object obj)
        {
            // Reads the object's "id" through GetJsonField, then builds the display text from a
            // new LocalizableText for that id and caches it.
            var id = obj.GetJsonField<string>("id");
            
            if (Cache.TryGetValue(id, out var value))
            {
                return value;
            }

            var localizableText = new LocalizableText(id);
            value = localizableText.ToString();
            Cache[id] = value;
            return value;
        }

        public static string Localize(this LocalizableText localizableText)
        {
            // Uses the text's own ToString instead of building a new LocalizableText, but shares
            // the same id-keyed cache.
            var id = localizableText.GetJsonField<string>("id");
            if (Cache.TryGetValue(id, out var value))
            {
                return value;
            }

            value = localizableText.ToString();
            Cache[id] = value;
            return value;
        }
    }

    public static class Json
    {
        public static string ToJson(object message)
        {
            try
            {
                return DwdJsonWriter.Instance.Write(message);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());

                // Any failure in the custom writer is logged, and the message is written again
                // with JSON.ToJSON.
                return JSON.ToJSON(message, false);
            }
        }
    }

    public class DwdJsonWriter : JsonWriter
    {
        /// <summary>
        /// One shared writer. Its walker is created on the first GetWalker call and reused after
        /// that.
        /// </summary>
        public static readonly DwdJsonWriter Instance = new DwdJsonWriter();
        private DwdModelWalker modelWalker;

        protected override IObjectWalker GetWalker()
        {
            return this.modelWalker ?? (this.modelWalker = new DwdModelWalker(new DataWriterSettings(new DwdJsonResolverStrategy())));
        }
    }

    sealed class IAttributeTokenizer : IDwdTypeTokenizer
    {
        public Type TokenizedType { get { return typeof(IAttribute); } }

        public bool Tokenize(DwdModelWalker walker, ICycleDetector detector, List<Token> tokens, object value)
        {
            var attribute = value as IAttribute;
            if (null == attribute) return false;
            var type = attribute.ValueType;
            var id = attribute.Name;
            // Emits an object named after the attribute, holding "name" and "value", with null
            // when Value is null. "modValue" and "originalValue" appear only when they are
            // non-null. For example, an attribute named cost with Value 3 and nothing else gives
            // name cost and value 3.
            tokens.Add(ModelGrammar.TokenObjectBegin("" + id));
            tokens.Add(ModelGrammar.TokenProperty("name"));
            tokens.Add(ModelGrammar.TokenPrimitive(id));
            tokens.Add(ModelGrammar.TokenProperty("value"));
            if (null != attribute.Value)
            {
                walker.GetTokens(tokens, detector, type, attribute.Value);
            }
            else
            {
                tokens.Add(ModelGrammar.TokenNull);
            }
            if (null != attribute.ModValue)
            {
                tokens.Add(ModelGrammar.TokenProperty("modValue"));
                walker.GetTokens(tokens, detector, type, attribute.ModValue);
            }
            if (null != attribute.OriginalValue)
            {
                tokens.Add(ModelGrammar.TokenProperty("originalValue"));
                walker.GetTokens(tokens, detector, type, attribute.OriginalValue);
            }
            tokens.Add(ModelGrammar.TokenObjectEnd);
            return true;
        }
    }

    sealed class DateTimeTokenizer : IDwdTypeTokenizer
    {
        public Type TokenizedType { get { return typeof(DateTime); } }

        public bool Tokenize(DwdModelWalker walker, ICycleDetector detector, List<Token> tokens, object value)
        {
            if (!(value is DateTime dateTime)) return false;
            // A date becomes a single number of Unix milliseconds, not a string.
            tokens.Add(ModelGrammar.TokenPrimitive(UnixTimeUtil.ToUnixTimeMilliseconds(dateTime)));
            return true;
        }
    }

    sealed class LocalizableTextTokenizer : IDwdTypeTokenizer
    {
        public Type TokenizedType { get { return typeof(LocalizableText); } }

        public bool Tokenize(DwdModelWalker walker, ICycleDetector detector, List<Token> tokens, object value)
        {
            var localizableText = value as LocalizableText;
            if (null == localizableText) return false;
            tokens.Add(ModelGrammar.TokenObjectBeginUnnamed);
            tokens.Add(ModelGrammar.TokenProperty("id"));
            // Writes both the raw id and its display text. Localize caches by this same id.
            tokens.Add(ModelGrammar.TokenPrimitive(localizableText.GetJsonField<string>("id")));
            tokens.Add(ModelGrammar.TokenProperty("displayText"));
            tokens.Add(ModelGrammar.TokenPrimitive(localizableText.Localize()));
            tokens.Add(ModelGrammar.TokenObjectEnd);
            return true;
        }
    }

    abstract class TupleTokenizer : IDwdTypeTokenizer
    {
        public abstract Type TokenizedType { get; }

        public bool Tokenize(DwdModelWalker walker, ICycleDetector detector, List<Token> tokens, object value)
        {
            // Returning false lets other tokenizers handle the value. For example, a
            // Tuple<int,string> matches Tuple2Tokenizer, because its generic definition is
            // Tuple<,>, while Tuple3Tokenizer declines it.
            if (!value.GetType().IsGenericType) return false;
            var type = value.GetType().GetGenericTypeDefinition();
            if (type != TokenizedType) return false;
            // Tuple items are read from non-public instance fields in the order GetFields returns
            // them and written as a JSON array. A null item passes a null type to the walker.
            var fields = value.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            tokens.Add(ModelGrammar.TokenArrayBeginUnnamed);
            foreach (var field in fields)
            {
                var subValue = field.GetValue(value);
                walker.GetTokens(tokens, detector, subValue?.GetType(), subValue);
            }
            tokens.Add(ModelGrammar.TokenArrayEnd);
            return true;
        }
    }

    sealed class Tuple2Tokenizer : TupleTokenizer
    {
        public override Type TokenizedType { get { return typeof(Tuple<,>); } }
    }

    sealed class Tuple3Tokenizer : TupleTokenizer
    {
        public override Type TokenizedType { get { return typeof(Tuple<,,>); } }
    }

    sealed class Tuple4Tokenizer : TupleTokenizer
    {
        public override Type TokenizedType { get { return typeof(Tuple<,,,>); } }
    }
}
