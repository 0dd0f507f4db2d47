/*
 * Clears the current game state when a match request is cancelled. Its Stop replay behaviour makes
 * the dispatcher close any open replay recording after this runs.
 */
using dwd.core.session;
using SimpleJson;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class CancelMatchRequestWithSpecificClientMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "CancelMatchRequestWithSpecificClient"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.Stop; }
		}

		public object Handle(object baseMessage)
		{
			State.ResetGame();
			return null;
		}
	}
}
