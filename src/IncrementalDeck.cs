namespace DeckTracker
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A deck known only by the cards seen on the board.
    /// </summary>
    public class IncrementalDeck : Deck
    {
        public override Dictionary<string, object> ToDictionary()
        {
            return ToDictionary(null, null, Enumerable.Empty<string>(), Cards);
        }
    }
}
