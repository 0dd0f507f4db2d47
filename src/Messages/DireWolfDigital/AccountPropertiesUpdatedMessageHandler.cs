/*
 * Records the account ID from an AccountPropertiesUpdated message only while State.AccountId is
 * still null. Any ID already set, here or by the dispatcher's reflection lookup, is kept.
 */
using dwd.core.session;
using SimpleJson;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class AccountPropertiesUpdatedMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "AccountPropertiesUpdated"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.None; }
		}

		public object Handle(object baseMessage)
		{
			if (State.AccountId == null)
			{
				State.AccountId = baseMessage.GetJsonField<string>("accountID");
			}

			return null;
		}
	}
}
