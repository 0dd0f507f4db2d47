/*
 * Bulk form of the single-league update. Every key of leaguesInfo is a league whose nested
 * newScore, narrowed from long to int, overwrites that league's State.LeagueRanks entry; leagues
 * missing from the message keep their old scores.
 */
using System.Collections.Generic;

namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class LeagueRanksMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "LeagueRanks"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      var leaguesInfo = baseMessage.GetJsonField<IDictionary<string, object>>("leaguesInfo");

      foreach (var league in leaguesInfo.Keys) {
        State.LeagueRanks[league] = (int)leaguesInfo[league].GetJsonField<long>("newScore");
      }

      return null;
    }
  }
}
