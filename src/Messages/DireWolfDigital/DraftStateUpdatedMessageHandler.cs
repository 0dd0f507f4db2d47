/*
 * Tracks draft and arena progress from DraftStateUpdated messages. State.DraftPicks is refreshed
 * from the previous picks on every message. Only while a game is in progress (State.CurrentGameId
 * set) is the starting deck chosen by mode: the Forge, Quest, Conquest and Chaos modes build it
 * from the draft picks, and the Draft modes use the mode info's current deck. A player deck that
 * is a PrepopulatedDeck is tagged with its mode. MatchFoundMessageHandler looks up the
 * LastForgeDeck and LastDraftDeck tags when reconnecting.
 */
using System.Linq;
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class DraftStateUpdatedMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "DraftStateUpdated"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.None; }
		}

		public object Handle(object baseMessage)
		{
			var state = baseMessage.GetJsonField<object>("state");
			// Each pick is cast to an array and its first element to string. Select is lazy, so
			// the casts run only when DraftPicks is enumerated. If any step along the path is
			// null, DraftPicks becomes null.
			State.DraftPicks = state?.GetJsonField<object>("collection")?.GetJsonField<SimpleJson.JsonArray>("previousPicks")?.Select(pick => (string) ((SimpleJson.JsonArray) pick)[0]);
			if (State.CurrentGameId == null)
			{
				return null;
			}

			// A missing or unlisted mode matches no case and leaves the deck unchanged.
			switch (state?.GetJsonField<object>("mode")?.ToString())
			{
				case "PhoenixPvEForge":
				case "PhoenixPvPForge":
					State.SetStartGameDeck(State.DraftPicks);
					if (State.Player?.Deck is PrepopulatedDeck forgePlayerDeck)
					{
						forgePlayerDeck.AddTags("Forge", "LastForgeDeck");
					}
					break;

				case "PhoenixPvEDraft":
				case "PhoenixPvPDraft":
					State.SetStartGameDeck(state.GetJsonField<object>("modeInfo")?.GetJsonField<object>("currentDeck"));
					if (State.Player?.Deck is PrepopulatedDeck draftPlayerDeck)
					{
						draftPlayerDeck.AddTags("Draft", "LastDraftDeck");
					}
					break;

				case "Quest":
					State.SetStartGameDeck(State.DraftPicks);
					if (State.Player?.Deck is PrepopulatedDeck soloArenaPlayerDeck)
					{
						soloArenaPlayerDeck.AddTags("Arena", "SoloArena");
					}
					break;
				
				case "Conquest":
					State.SetStartGameDeck(State.DraftPicks);
					if (State.Player?.Deck is PrepopulatedDeck versusArenaPlayerDeck)
					{
						versusArenaPlayerDeck.AddTags("Arena", "VersusArena");
					}
					break;
				
				case "Chaos":
					State.SetStartGameDeck(State.DraftPicks);
					(State.Player?.Deck as PrepopulatedDeck)?.AddTags("Arena", "ChaosArena");
					break;
			}

			return null;
		}
	}
}
