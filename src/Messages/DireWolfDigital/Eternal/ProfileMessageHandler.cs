/*
 * Stores the profile's accountID in State.AccountId only while that is null, so the first profile
 * message wins and later ones leave it unchanged.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class ProfileMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "Profile"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      if (State.AccountId == null) {
        State.AccountId = baseMessage.GetJsonField<string>("accountID");
      }

      return null;
    }
  }
}
