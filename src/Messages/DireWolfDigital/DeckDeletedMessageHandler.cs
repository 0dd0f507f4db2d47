/*
 * Removes a deleted deck from State.Decks by its deckID. An ID that is not held leaves the decks
 * unchanged.
 */
using dwd.core.session;
using SimpleJson;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class DeckDeletedMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "DeckDeleted"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.None; }
		}

		public object Handle(object baseMessage)
		{
			var deckId = baseMessage.GetJsonField<string>("deckID");
			if (State.Decks.ContainsKey(deckId))
			{
				State.Decks.Remove(deckId);
			}

			return null;
		}
	}
}
