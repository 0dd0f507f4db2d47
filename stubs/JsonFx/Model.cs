// Stand-in for the game's JsonFx model walker: turns an object graph into tokens.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonFx.Serialization;
using JsonFx.Serialization.GraphCycles;

namespace JsonFx.Model
{
    public static class ModelGrammar
    {
        public static readonly Token TokenNull = new Token(TokenType.Primitive);
        public static readonly Token TokenObjectBeginUnnamed = new Token(TokenType.ObjectBegin);
        public static readonly Token TokenObjectEnd = new Token(TokenType.ObjectEnd);
        public static readonly Token TokenArrayBeginUnnamed = new Token(TokenType.ArrayBegin);
        public static readonly Token TokenArrayEnd = new Token(TokenType.ArrayEnd);

        /// <summary>
        /// The name is a hint for typed formats; JSON output does not show it.
        /// </summary>
        public static Token TokenObjectBegin(string name)
        {
            return new Token(TokenType.ObjectBegin, name);
        }

        public static Token TokenProperty(string name)
        {
            return new Token(TokenType.Property, name);
        }

        public static Token TokenPrimitive(object value)
        {
            return new Token(TokenType.Primitive, value);
        }
    }

    public class ModelWalker : IObjectWalker
    {
        private readonly DataWriterSettings settings;

        public ModelWalker(DataWriterSettings settings)
        {
            this.settings = settings;
        }

        public IEnumerable<Token> GetTokens(object value)
        {
            var tokens = new List<Token>();
            GetTokens(tokens, new ReferenceCycleDetector(), value?.GetType(), value);
            return tokens;
        }

        /// <summary>
        /// Null, primitives and enums (by name) are primitives; dictionaries (keys by ToString) are
        /// objects; other sequences are arrays; any other object gives its public fields and
        /// properties. An object already on the path is written as null, which stops a cycle.
        /// </summary>
        public virtual void GetTokens(List<Token> tokens, ICycleDetector detector, Type type, object value)
        {
            if (value == null)
            {
                tokens.Add(ModelGrammar.TokenNull);
                return;
            }

            if (value is Enum)
            {
                tokens.Add(ModelGrammar.TokenPrimitive(value.ToString()));
                return;
            }

            if (value is string || value is decimal || value is Guid || value.GetType().IsPrimitive)
            {
                tokens.Add(ModelGrammar.TokenPrimitive(value));
                return;
            }

            if (!detector.Add(value))
            {
                tokens.Add(ModelGrammar.TokenNull);
                return;
            }

            if (value is IDictionary dictionary)
            {
                tokens.Add(ModelGrammar.TokenObjectBeginUnnamed);
                foreach (DictionaryEntry entry in dictionary)
                {
                    AddProperty(tokens, detector, entry.Key.ToString(), entry.Value);
                }

                tokens.Add(ModelGrammar.TokenObjectEnd);
            }
            else if (value is IEnumerable sequence)
            {
                tokens.Add(ModelGrammar.TokenArrayBeginUnnamed);
                foreach (var item in sequence)
                {
                    GetTokens(tokens, detector, item?.GetType(), item);
                }

                tokens.Add(ModelGrammar.TokenArrayEnd);
            }
            else
            {
                tokens.Add(ModelGrammar.TokenObjectBegin(value.GetType().Name));
                foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    AddProperty(tokens, detector, GetName(field), field.GetValue(value));
                }

                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    AddProperty(tokens, detector, GetName(property), property.GetValue(value, null));
                }

                tokens.Add(ModelGrammar.TokenObjectEnd);
            }

            detector.Remove(value);
        }

        private void AddProperty(List<Token> tokens, ICycleDetector detector, string name, object value)
        {
            tokens.Add(ModelGrammar.TokenProperty(name));
            GetTokens(tokens, detector, value?.GetType(), value);
        }

        private string GetName(MemberInfo member)
        {
            return settings.ResolverStrategy?.GetName(member) ?? member.Name;
        }
    }
}
