/*
 * Reports ReplayBehavior.Start for a single-player match. Unlike the deckID handlers, it passes
 * the whole deck field, read as an object, to State.SetStartGameDeck.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class PhoenixRequestSinglePlayerMatchMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "PhoenixRequestSinglePlayerMatch"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Start; }
    }

    public object Handle(object baseMessage) {
      State.SetStartGameDeck(baseMessage.GetJsonField<object>("deck"));

      return null;
    }
  }
}
