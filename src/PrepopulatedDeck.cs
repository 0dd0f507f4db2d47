namespace DeckTracker
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A deck whose cards are known at the start; OriginalCards holds them, Cards what is left.
    /// </summary>
    public class PrepopulatedDeck : Deck
    {
        public string Id;
        public string Name;
        public readonly List<string> Tags = new List<string>();

        public PrepopulatedDeck(PrepopulatedDeck deck)
        {
            Id = deck.Id;
            Name = deck.Name;
            Tags.AddRange(deck.Tags);
            Cards = deck.Cards.Clone();
            OriginalCards = deck.OriginalCards.Clone();
        }

        public PrepopulatedDeck(IEnumerable<string> cards)
        {
            SetCards(cards);
            OriginalCards = Cards.Clone();
        }

        /// <summary>
        /// A serialized deck: "deckID", "deckName" and "piles", whose "GeneralPile" holds one card
        /// id per copy.
        /// </summary>
        public PrepopulatedDeck(object serializedDeck)
            : this(serializedDeck.GetJsonField<object>("piles")?.GetJsonField<IEnumerable>("GeneralPile")?.Cast<object>().Select(card => card.ToString()) ?? Enumerable.Empty<string>())
        {
            Id = serializedDeck.GetJsonField<object>("deckID")?.ToString();
            Name = serializedDeck.GetJsonField<string>("deckName");
        }

        public void AddTags(params string[] tags)
        {
            Tags.AddRange(tags.Except(Tags).ToList());
        }

        public override Dictionary<string, object> ToDictionary()
        {
            return ToDictionary(Id, Name, Tags, OriginalCards);
        }
    }
}
