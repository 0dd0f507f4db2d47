/*
 * Queueing for a match reports ReplayBehavior.Start, and the message's deck field, read as an
 * object rather than an Id string, becomes the starting deck.
 */
namespace DeckTracker.Messages.DireWolfDigital {
  public class RequestQueueMatchMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "RequestQueueMatch"; }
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
