/*
 * Reports ReplayBehavior.Start for a tournament game and passes the deckID string to
 * State.SetStartGameDeck. The deck Id recorded on joining is not consulted here.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class PhoenixStartAsyncTournamentGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "PhoenixStartAsyncTournamentGame"; }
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
