/*
 * Reports ReplayBehavior.Start and starts the game with the deck Id held in
 * State.SurvivalModeDeckId; the message's own contents are ignored.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class SurvivalModePlayGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "SurvivalModePlayGame"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Start; }
    }

    public object Handle(object baseMessage) {
      State.SetStartGameDeck(State.SurvivalModeDeckId);

      return null;
    }
  }
}
