/*
 * Handles RequestSinglePlayerMatch by passing the message's deck field to State.SetStartGameDeck.
 * Its Start replay behaviour lets the dispatcher open a replay recording when none is open.
 */
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class RequestSinglePlayerMatchMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "RequestSinglePlayerMatch"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.Start; }
		}

		public object Handle(object baseMessage)
		{
			State.SetStartGameDeck(baseMessage.GetJsonField<object>("deck"));
			return null;
		}
	}
}
