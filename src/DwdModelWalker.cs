/*
 * For each non-null value passed to GetTokens, decides whether one of the component's
 * type-specific tokenizers writes it. The tokenizers are tried in the order of the Tokenizers
 * array, so when several fit, the earlier one gets the first chance.
 */
namespace DeckTracker
{
    using System;
    using System.Collections.Generic;

    using JsonFx.Model;
    using JsonFx.Serialization;
    using JsonFx.Serialization.GraphCycles;

    /// <summary>
    /// Lets the first tokenizer that fits a value and takes it write that value; the base walker
    /// writes the rest.
    /// </summary>
    public class DwdModelWalker : ModelWalker
    {
        private static readonly IDwdTypeTokenizer[] Tokenizers =
        {
            new IAttributeTokenizer(),
            new DateTimeTokenizer(),
            new LocalizableTextTokenizer(),
            new Tuple2Tokenizer(),
            new Tuple3Tokenizer(),
            new Tuple4Tokenizer()
        };

        public DwdModelWalker(DataWriterSettings settings) : base(settings)
        {
        }

        public override void GetTokens(List<Token> tokens, ICycleDetector detector, Type type, object value)
        {
            if (value != null)
            {
                var valueType = value.GetType();
                foreach (var tokenizer in Tokenizers)
                {
                    var tokenizedType = tokenizer.TokenizedType;
                    // IsAssignableFrom covers the type itself, subclasses and implemented
                    // interfaces. The second test lets an open generic definition fit its
                    // constructed types, e.g. typeof(Tuple<,>) fits Tuple<int, string>, which
                    // IsAssignableFrom alone rejects.
                    var fits = tokenizedType.IsAssignableFrom(valueType) || valueType.IsGenericType && valueType.GetGenericTypeDefinition() == tokenizedType;
                    if (fits && tokenizer.Tokenize(this, detector, tokens, value))
                    {
                        return;
                    }
                }
            }

            // Reached by null values and by any value that no tokenizer took.
            base.GetTokens(tokens, detector, type, value);
        }
    }
}
