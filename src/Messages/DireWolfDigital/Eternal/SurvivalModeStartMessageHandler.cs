/*
 * Stores the deck field of a survival-mode start in State.SurvivalModeDeckId, which the
 * survival-mode play-game handler later uses as the starting deck.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class SurvivalModeStartMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "SurvivalModeStart"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      State.SurvivalModeDeckId = baseMessage.GetJsonField<string>("deck");

      return null;
    }
  }
}
