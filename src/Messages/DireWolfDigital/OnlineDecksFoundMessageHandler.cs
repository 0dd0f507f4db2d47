/*
 * Replaces State.Decks with one PrepopulatedDeck per entry of the decks array, keyed by Id. It
 * first initializes the cards list, and if that still reports uninitialized it returns early and
 * keeps the existing decks.
 */
using SimpleJson;

namespace DeckTracker.Messages.DireWolfDigital {
  public class OnlineDecksFoundMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "OnlineDecksFound"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      State.InitializeCardsList();
      if (!State.IsCardsListInitialized) {
        return null;
      }

      var decks = baseMessage.GetJsonField<JsonArray>("decks");
      State.Decks.Clear();
      foreach (var data in decks) {
        var deck = new PrepopulatedDeck(data);
        State.Decks[deck.Id] = deck;
      }

      return null;
    }
  }
}
