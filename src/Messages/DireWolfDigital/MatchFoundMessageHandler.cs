/*
 * Starts tracking a match on MatchFound. It stores the game ID and a start timestamp, derives
 * State.GameMode from the game options and, on a reconnect, restores the Forge or Draft deck.
 * Eternal reads the mode from ClientGameMode and other game types read it from gameHandler. A
 * Legends match with a tournamentDefID is forced to HydraTournament. On reconnect, the stored deck
 * tagged LastForgeDeck or LastDraftDeck becomes the starting deck again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using dwd.core.session;

namespace DeckTracker.Messages.DireWolfDigital
{
	public class MatchFoundMessageHandler : IMessageHandler
	{
		public string MessageName
		{
			get { return "MatchFound"; }
		}

		public ReplayBehavior ReplayBehavior
		{
			get { return ReplayBehavior.Start; }
		}

		public object Handle(object baseMessage)
		{
			State.CurrentGameId = baseMessage.GetJsonField<string>("gameID");
			// This becomes the startTime that the dispatcher writes when the game completes.
			State.CurrentGameStartTimestamp = DateTime.UtcNow.ToUnixTimeMilliseconds();

			var gameOptions = baseMessage.GetJsonField<IDictionary<string, object>>("gameOptions");
			State.GameMode = gameOptions.ContainsKey(State.GameType == GameType.Eternal ? "ClientGameMode" : "gameHandler") ?
				(string) gameOptions[State.GameType == GameType.Eternal ? "ClientGameMode" : "gameHandler"] : null;
			if (State.GameType == GameType.TheElderScrollsLegends && gameOptions.ContainsKey("tournamentDefID"))
			{
				State.GameMode = "HydraTournament";
			}
			
			// Only the exact string "true" counts as reconnecting. Any other value or a missing
			// key leaves IsReconnecting unchanged rather than false.
			var reconnecting = gameOptions.ContainsKey("Reconnecting") ? (string)gameOptions["Reconnecting"] : null;
			if (reconnecting == "true")
			{
				// The dispatcher reads this flag before each handler runs and does not log the
				// replay of a reconnected game.
				State.IsReconnecting = true;
				switch (State.GameMode)
				{
					case "Forge":
						// FirstOrDefault gives null when no stored deck carries the tag, and that
						// null is passed on as the start deck.
						var forgeDeck = State.Decks.Values.FirstOrDefault(d => d.Tags.Contains("LastForgeDeck"));
						State.SetStartGameDeck(forgeDeck);
						if (State.Player?.Deck is PrepopulatedDeck forgePlayerDeck)
						{
							forgePlayerDeck.AddTags("Forge", "LastForgeDeck");
						}
						break;
					
					case "Draft":
						var draftDeck = State.Decks.Values.FirstOrDefault(d => d.Tags.Contains("LastDraftDeck"));
						State.SetStartGameDeck(draftDeck);
						(State.Player?.Deck as PrepopulatedDeck)?.AddTags("Draft", "LastDraftDeck");
						break;
				}
			}
			return null;
		}
	}
}
