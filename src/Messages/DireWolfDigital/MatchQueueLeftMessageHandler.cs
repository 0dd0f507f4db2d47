/*
 * Leaving the match queue reports ReplayBehavior.Stop and calls State.ResetGame to clear per-game
 * state.
 */
namespace DeckTracker.Messages.DireWolfDigital {
  public class MatchQueueLeftMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "MatchQueueLeft"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Stop; }
    }

    public object Handle(object baseMessage) {
      State.ResetGame();

      return null;
    }
  }
}
