/*
 * Reports ReplayBehavior.Stop when a game completes and returns a CompletedGameResults for the
 * dispatcher. The game ID and type are copied straight from the message. Result is the gameResults
 * entry under State.AccountId, which the profile handler sets, so the account has to be known
 * before this message arrives.
 */
namespace DeckTracker.Messages.DireWolfDigital.Eternal {
  public class PhoenixGameCompletedMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "PhoenixGameCompleted"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Stop; }
    }

    public object Handle(object baseMessage) {
      var gameId = baseMessage.GetJsonField<string>("gameID");
      var gameType = baseMessage.GetJsonField<string>("gameType");
      var gameResults = baseMessage.GetJsonField<object>("gameResults");
      var result = gameResults.GetJsonField<string>(State.AccountId);
      return new MessageDispatcher.CompletedGameResults {
        GameId = gameId,
        GameType = gameType,
        Result = result
      };
    }
  }
}
