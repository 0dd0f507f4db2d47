/*
 * Starting a story game reports ReplayBehavior.Start and passes the message's deckID string to
 * State.SetStartGameDeck; no other field is read.
 */
namespace DeckTracker.Messages.DireWolfDigital.TheElderScrollsLegends {
  public class PlayStoryGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "PlayStoryGame"; }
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
