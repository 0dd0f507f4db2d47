/*
 * Keeps a deck as card id to copy count. SetCards counts a one-id-per-copy list into a new Cards
 * map, and the static ToDictionary expands a count map back into such a list.
 */
namespace DeckTracker
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Card id to count.
    /// </summary>
    public abstract class Deck
    {
        public SafeDictionary<string, int> Cards = new SafeDictionary<string, int>();
        public SafeDictionary<string, int> OriginalCards = new SafeDictionary<string, int>();

        public void SetCards(IEnumerable<string> cards)
        {
            Cards = new SafeDictionary<string, int>();
            foreach (var card in cards)
            {
                // A missing id reads as 0, so ["a", "b", "a"] counts a=2, b=1.
                Cards[card]++;
            }
        }

        /// <summary>
        /// The deck as played, with "cards" holding one card id per copy.
        /// </summary>
        public abstract Dictionary<string, object> ToDictionary();

        protected static Dictionary<string, object> ToDictionary(string id, string name, IEnumerable<string> tags, SafeDictionary<string, int> cards)
        {
            // Repeat turns {a: 2, b: 1} back into a, a, b, and a count of 0 adds nothing.
            return new Dictionary<string, object>
            {
                { "id", id },
                { "name", name },
                { "tags", tags },
                { "cards", cards.SelectMany(card => Enumerable.Repeat(card.Key, card.Value)).ToList() }
            };
        }
    }
}
