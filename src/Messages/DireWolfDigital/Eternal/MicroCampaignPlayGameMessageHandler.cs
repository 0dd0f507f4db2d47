/*
 * Reports ReplayBehavior.Start for a micro-campaign game and passes the message's deckID string to
 * State.SetStartGameDeck; nothing is returned.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class MicroCampaignPlayGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "MicroCampaignPlayGame"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Start; }
    }

    public object Handle(object baseMessage) {
      State.SetStartGameDeck(baseMessage.GetJsonField<string>("deckID"));

      return null;
    }
  }
}
