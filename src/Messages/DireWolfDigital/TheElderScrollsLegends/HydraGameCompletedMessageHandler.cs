/*
 * Reports ReplayBehavior.Stop when a game completes and returns a CompletedGameResults for the
 * dispatcher. Unlike the other completion handler, it reads gameResults as a dictionary and
 * indexes it directly by State.AccountId. So AccountId must be set and present as a key.
 */
using System.Collections.Generic;

namespace DeckTracker.Messages.DireWolfDigital.TheElderScrollsLegends {
  public class HydraGameCompletedMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "HydraGameCompleted"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Stop; }
    }

    public object Handle(object baseMessage) {
      var gameId = baseMessage.GetJsonField<string>("gameID");
      var gameType = baseMessage.GetJsonField<string>("gameType");
      var gameResults = baseMessage.GetJsonField<IDictionary<string, object>>("gameResults");
      var result = (string)gameResults[State.AccountId];
      return new MessageDispatcher.CompletedGameResults {
        GameId = gameId,
        GameType = gameType,
        Result = result
      };
    }
  }
}
