/*
 * Reports ReplayBehavior.Start for a draft game and sets the start deck from the deck field. It
 * then tags the player's deck Draft and LastDraftDeck, but only when a player exists and its deck
 * is a PrepopulatedDeck.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class PlayDraftGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "PlayDraftGame"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Start; }
    }

    public object Handle(object baseMessage) {
      State.SetStartGameDeck(baseMessage.GetJsonField<string>("deck"));
      (State.Player?.Deck as PrepopulatedDeck)
        ?.AddTags(new[] { "Draft", "LastDraftDeck" });

      return null;
    }
  }
}
