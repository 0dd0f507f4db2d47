/*
 * Resets the game state on GetAvailableProducts. Its Invalidate behaviour clears the replay's
 * validity, so the dispatcher closes any open recording without logging it.
 */
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class GetAvailableProductsMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "GetAvailableProducts"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.Invalidate; }
		}

		public object Handle(object baseMessage)
		{
			State.ResetGame();
			return null;
		}
	}
}
