/*
 * Refreshes State.SurvivalModeDeckId from status.playerDeck. When status is null, the
 * null-conditional read stores null and clears any deck Id remembered earlier.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class SurvivalModeStatusMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "SurvivalModeStatus"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      var status = baseMessage.GetJsonField<object>("status");
      State.SurvivalModeDeckId = status?.GetJsonField<string>("playerDeck");

      return null;
    }
  }
}
