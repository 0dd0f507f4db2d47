/*
 * Sets the starting deck from the message's deckID, falling back to State.SurvivalModeDeckId when
 * none is given. It then sends GetActiveAsyncTournaments, whose reply
 * ActiveAsyncTournamentsMessageHandler uses to set the start deck again from tournament progress.
 */
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class StartAsyncTournamentGameMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "StartAsyncTournamentGame"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.Start; }
		}

		public object Handle(object baseMessage)
		{
			State.SetStartGameDeck(baseMessage.GetJsonField<string>("deckID") ?? State.SurvivalModeDeckId);
			var sessionProvider = SessionProvider.Find();
			sessionProvider.WriteSimpleMessage("GetActiveAsyncTournaments");
			return null;
		}
	}
}
