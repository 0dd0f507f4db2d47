/*
 * Reads the deck of the first tournament progress entry in an ActiveAsyncTournaments message,
 * wraps it in a PrepopulatedDeck and makes that the starting deck.
 */
using System.Linq;
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class ActiveAsyncTournamentsMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "ActiveAsyncTournaments"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.None; }
		}

		public object Handle(object baseMessage)
		{
			// If the array or its first entry is null, the null-conditional chain yields null, and
			// the handler returns without touching State.
			var deckInfoDictionary = baseMessage.GetJsonField<SimpleJson.JsonArray>("tournamentProgress")?.FirstOrDefault()?.GetJsonField<System.Collections.Generic.IDictionary<string, object>>("deck");
			if (deckInfoDictionary == null)
			{
				return null;
			}

			var deck = new PrepopulatedDeck(deckInfoDictionary);
			State.SetStartGameDeck(deck);
			return null;
		}
	}
}
