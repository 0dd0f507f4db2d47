/*
 * Parses the tournament-joined message's deck object into a PrepopulatedDeck and keeps only its
 * Id, as State.SurvivalModeDeckId. The parsed deck is not stored, and the replay behavior is None.
 */
using System.Collections.Generic;

namespace DeckTracker.Messages.DireWolfDigital {
  public class AsyncTournamentJoinedMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "AsyncTournamentJoined"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.None; }
    }

    public object Handle(object baseMessage) {
      var data =
        baseMessage.GetJsonField<IDictionary<string, object>>("deck");
      var deck = new PrepopulatedDeck(data);
      State.SurvivalModeDeckId = deck.Id;

      return null;
    }
  }
}
