/*
 * Activating a campaign game node reports ReplayBehavior.Start and passes the message's deck
 * field, read as an object, to State.SetStartGameDeck.
 */
namespace DeckTracker.Messages.DireWolfDigital.TheElderScrollsLegends {
  public class HydraCampaignActivateGameNodeMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "HydraCampaignActivateGameNode"; }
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
