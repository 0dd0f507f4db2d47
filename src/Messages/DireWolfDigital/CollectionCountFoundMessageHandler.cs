/*
 * Answers a pending Collection command. The dispatcher stores the command id in
 * State.CollectionCommandId and sends GetCollectionCount. This handler replies to that id with a
 * map from archetype ID to owned count, then clears the id. Messages that arrive with no pending
 * command are dropped.
 */
using System.Linq;
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class CollectionCountFoundMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "CollectionCountFound"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.None; }
		}

		public object Handle(object baseMessage)
		{
			if (State.CollectionCommandId == null)
			{
				return null;
			}

			// The id is kept here, so a later CollectionCountFound message can still answer the
			// same command.
			if (!State.IsCardsListInitialized)
			{
				Logger.Log(MessageType.Command, State.CollectionCommandId.Value, "Please wait until the game client is fully initialized.");
				return null;
			}

			var collectionCountList = baseMessage.GetJsonField<SimpleJson.JsonArray>("collectionCountList");
			// The count is tradable plus nontradable, so 2 and 1 give 3. ToDictionary throws on a
			// duplicate archetype ID.
			var allCountsMap = collectionCountList.ToDictionary(c => c.GetJsonField<string>("archetypeID"), c => c.GetJsonField<long>("tradable") + c.GetJsonField<long>("nontradable"));
			// Keeps only archetypes present in State.Cards with a count above zero.
			var filteredCountsMap = allCountsMap
				.Where(entry => State.Cards.ContainsKey(entry.Key) && entry.Value > 0)
				.ToDictionary(k => k.Key, v => v.Value);

			Logger.Log(MessageType.Command, State.CollectionCommandId.Value, filteredCountsMap);

			State.CollectionCommandId = null;
			return null;
		}
	}
}
