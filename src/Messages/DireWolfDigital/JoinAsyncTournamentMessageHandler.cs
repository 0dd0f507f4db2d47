/*
 * Stores the deckID chosen on joining a tournament in State.SurvivalModeDeckId, the same field the
 * survival-mode and tournament-joined handlers write.
 */
namespace DeckTracker.Messages.DireWolfDigital {
  public class JoinAsyncTournamentMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "JoinAsyncTournament"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      State.SurvivalModeDeckId = baseMessage.GetJsonField<string>("deckID");

      return null;
    }
  }
}
