/*
 * Records one league's new score. The league field keys State.LeagueRanks, and
 * leagueInfo.newScore, read as a long and narrowed to int, overwrites any earlier score.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class LeagueRankMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "LeagueRank"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      var league = baseMessage.GetJsonField<string>("league");
      var leagueInfo = baseMessage.GetJsonField<object>("leagueInfo");
      var score = (int)leagueInfo.GetJsonField<long>("newScore");
      State.LeagueRanks[league] = score;

      return null;
    }
  }
}
