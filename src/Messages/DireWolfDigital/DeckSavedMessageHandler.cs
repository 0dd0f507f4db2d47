/*
 * Parses the embedded deck of a deck-saved message and stores it in State.Decks under its Id.
 * Saving a deck again replaces its earlier entry, and the replay behavior is None.
 */
using System.Collections.Generic;

namespace DeckTracker.Messages.DireWolfDigital {
  public class DeckSavedMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "DeckSaved"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      var data =
        baseMessage.GetJsonField<IDictionary<string, object>>("deck");
      var deck = new PrepopulatedDeck(data);
      State.Decks[deck.Id] = deck;

      return null;
    }
  }
}
