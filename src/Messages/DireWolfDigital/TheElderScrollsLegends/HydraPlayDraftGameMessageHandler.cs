/*
 * Reports ReplayBehavior.Start for a draft game without naming a deck. A null State.CurrentGameId
 * is set to Guid.Empty's string form, and an existing Id is kept.
 */
using System;

namespace DeckTracker.Messages.DireWolfDigital.TheElderScrollsLegends {
  public class HydraPlayDraftGameMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "HydraPlayDraftGame"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Start; }
    }

    public object Handle(object baseMessage) {
      if (State.CurrentGameId == null) {
        State.CurrentGameId = Guid.Empty.ToString();
      }

      return null;
    }
  }
}
