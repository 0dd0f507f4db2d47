/*
 * Tests of how the tracker's shared static State reacts to board snapshots, entity events, match
 * and draft messages and commands. Each test feeds lines through Run and checks the resulting
 * State or the lines Run returns. Covered areas include deck counts rebuilt from the board, player
 * and opponent assignment, rank capture, replay suppression, draft and reconnect decks, card-list
 * reloading and error answers. Because State is shared between tests, any test that changes the
 * game type, stored decks, avatars or initialization flags puts them back in a finally block, so
 * later tests still start from Eternal defaults.
 */
namespace DeckTracker.Tests
{
    using System.Collections.Generic;
    using System.Linq;

    using dwd.core.archetypes;
    using Xunit;
    using static Game;

    public class BoardRules : GameTests
    {
        /// <summary>
        /// Registers an entity owned by "me" in State.Entities under its id and returns it, so the
        /// same call can also add it to OriginalDeckEntities.
        /// </summary>
        private static EntityComponent Entity(string id, string archetype, EntityComponent parent)
        {
            return State.Entities[id] = new EntityComponent { Id = id, OwningPlayerId = "me", ArchetypeId = archetype, Parent = parent };
        }

        /// <summary>
        /// The deck starts with 1-1 twice and 1-2 once. Drawn cards are original entities now in
        /// hand: a (1-1), b and c (1-2). Cards put in are entities in the deck that were not
        /// original: e (1-3). Expected result: 1-1 goes 2→1, 1-2 goes 1→0 and stays at 0 rather
        /// than -1, and 1-3 becomes 1. The hand-only 1-4 and the "unknown" archetype add no key,
        /// which leaves exactly three.
        /// </summary>
        [Fact]
        public void APrepopulatedDeckLosesTheCardsDrawnAndGainsTheCardsPutIn()
        {
            var deck = new EntityComponent { Name = "deck" };
            var hand = new EntityComponent { Name = "hand" };
            var player = new PlayerState { Id = "me", Deck = new PrepopulatedDeck(new[] { "1-1", "1-1", "1-2" }) };
            player.OriginalDeckEntities.UnionWith(new[] { Entity("a", "1-1", hand), Entity("b", "1-2", hand), Entity("c", "1-2", hand), Entity("d", "1-1", deck) });
            Entity("e", "1-3", deck);
            Entity("f", "1-4", hand);
            Entity("g", "unknown", deck);

            player.UpdateDeckFromBoardState();
            // The same counts are expected after a second update, so repeating it must not
            // subtract the drawn cards again.
            player.UpdateDeckFromBoardState();

            Assert.Equal(new[] { 1, 0, 1 }, new[] { "1-1", "1-2", "1-3" }.Select(card => player.Deck.Cards[card]));
            Assert.Equal(3, player.Deck.Cards.Count);
        }

        /// <summary>
        /// Only original entities with a known archetype count, two 1-4s here. The null and
        /// "unknown" archetypes are dropped, and e is left out because it is not original, even
        /// though no entity has a parent.
        /// </summary>
        [Fact]
        public void AnIncrementalDeckHoldsTheKnownCardsSeenInTheDeck()
        {
            var player = new PlayerState { Id = "me", Deck = new IncrementalDeck() };
            player.OriginalDeckEntities.UnionWith(new[] { Entity("a", "1-4", null), Entity("b", null, null), Entity("c", "1-4", null), Entity("d", "unknown", null) });
            Entity("e", "1-1", null);

            player.UpdateDeckFromBoardState();

            Assert.Equal(new Dictionary<string, int> { { "1-4", 2 } }, player.Deck.Cards);
        }

        [Fact]
        public void ThePlayerIsTheLocalAccountWithAnIncrementalDeckWhenNoneWasChosen()
        {
            // The local account is listed second, so the player is found by account, not by
            // position.
            Run(Board("opp", Player));

            Assert.Equal(new[] { Player, "opp" }, new[] { State.Player.Id, State.Opponent.Id });
            Assert.Equal(new Dictionary<string, int> { { "1-4", 1 } }, State.Player.Deck.Cards);
            Assert.Equal(new Dictionary<string, int> { { "1-1", 2 }, { "1-2", 1 } }, State.Opponent.Deck.Cards);
        }

        [Fact]
        public void AnythingButTwoAccountsResetsTheGame()
        {
            // Three accounts in the serialized state clear both the current game id and the
            // player.
            Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}", Sequence("SerializedGameState", "{\"playerAccounts\":[\"a\",\"b\",\"c\"]}"));

            Assert.Null(State.CurrentGameId);
            Assert.Null(State.Player);
        }

        [Fact]
        public void EntitiesAreAddedIntroducedMovedAndDestroyed()
        {
            // The four events run in order: add n under hand, give n its attributes, move c1 to
            // hand, destroy c2.
            Run(Board(Player, "opp"),
                Sequence("EntityAdded", "{\"parentEntityID\":\"hand\",\"entityID\":\"n\",\"owningPlayerID\":\"player-account\"}"),
                Sequence("EntityIntroduced", "{\"entityID\":\"n\",\"attributeMap\":[{\"name\":10000,\"value\":\"1-102\"}]}"),
                Sequence("EntityMoved", "{\"entityID\":\"c1\",\"destinationID\":\"hand\"}"),
                Sequence("EntityDestroyed", "{\"entityID\":\"c2\"}"));

            var added = State.Entities["n"];
            Assert.Equal(new[] { "hand", "Torch Bearer", "1-2" }, new[] { added.Parent.Id, added.Name, added.OriginalArchetypeId });
            Assert.Equal("hand", State.Entities["c1"].Parent.Id);
            // A destroyed entity keeps its entry in State.Entities but loses its parent.
            Assert.Null(State.Entities["c2"].Parent);
            Assert.Equal(new[] { "c3" }, State.Entities["deck"].Children.Select(child => child.Id));
            // Children are listed in arrival order: n was added before c1 moved in.
            Assert.Equal(new[] { "n", "c1" }, State.Entities["hand"].Children.Select(child => child.Id));
            // None of these events change the player's deck counts.
            Assert.Equal(new Dictionary<string, int> { { "1-1", 2 }, { "1-2", 1 } }, State.Player.Deck.Cards);
        }

        [Fact]
        public void TheRankIsTakenForTheLocalEternalAccountBelowMasterOnly()
        {
            // Scores are stored per league and only read later, when a match's mode picks one:
            // Draft gives 8 here, not Constructed's 5.
            Run("In LeagueRanks {\"leaguesInfo\":{\"Constructed\":{\"newScore\":5},\"Draft\":{\"newScore\":8}}}");
            var draft = "In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"ClientGameMode\":\"Draft\"}}";
            Run(draft, Board(Player, "opp", Attribute(400646, "\"Silver\"")));
            Assert.Equal(8, State.PlayerRank);

            // A Master value for the same attribute leaves the rank unset.
            Run("Scene Menu", draft, Board(Player, "opp", Attribute(400646, "\"Master\"")));
            Assert.Null(State.PlayerRank);
            // With the local account second, the Silver value is not taken as the player's rank.
            Run("Scene Menu", draft, Board("opp", Player, Attribute(400646, "\"Silver\"")));
            Assert.Null(State.PlayerRank);

            // Legends reads the mode from gameHandler instead of ClientGameMode, and still sets no
            // rank.
            State.GameType = GameType.TheElderScrollsLegends;
            try
            {
                Run("Scene Menu", "In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"gameHandler\":\"Draft\"}}", Board(Player, "opp", Attribute(400646, "\"Silver\"")));
            }
            finally
            {
                // Restores the default game type, because State outlives this test.
                State.GameType = GameType.Eternal;
            }

            Assert.Equal("Draft", State.GameMode);
            Assert.Null(State.PlayerRank);
        }
    }

    public class ReplayRules : GameTests
    {
        /// <summary>
        /// Every case ends g1 without a replay: a completion with no board seen, leaving the queue,
        /// cancelling, asking for products, or completing a game that was joined while
        /// reconnecting.
        /// </summary>
        [Theory]
        [InlineData("In PhoenixGameCompleted {\"gameID\":\"g1\",\"gameResults\":{}}")]
        [InlineData("Board", "In MatchQueueLeft")]
        [InlineData("Board", "In CancelMatchRequestWithSpecificClient")]
        [InlineData("Board", "In GetAvailableProducts")]
        [InlineData("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"Reconnecting\":\"true\"}}", "Board", "In PhoenixGameCompleted {\"gameID\":\"g1\",\"gameResults\":{}}")]
        public void AGameEndsWithoutAReplayUnlessValidatedWithAResultAndNotReconnecting(params string[] lines)
        {
            Run("Out RequestQueueMatch {\"deck\":" + Deck1 + "}", "In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}");
            // The "Board" placeholder is swapped for a real board snapshot between the two
            // accounts.
            var received = Run(lines.Select(line => line == "Board" ? Board(Player, "opp") : line).ToArray());

            Assert.Null(State.CurrentGameId);
            Assert.DoesNotContain(received, line => line.Contains("|Replay|"));
            // A later completion for the same game also yields no replay, because the game id has
            // already been cleared.
            Assert.DoesNotContain(Run("In PhoenixGameCompleted {\"gameID\":\"g1\",\"gameResults\":{}}"), line => line.Contains("|Replay|"));
        }

        [Fact]
        public void ALegendsReplayStartsByAskingForTheProfile()
        {
            State.GameType = GameType.TheElderScrollsLegends;
            try
            {
                // In Legends, starting a story game sends an outgoing GetProfile request for the
                // local account.
                Assert.Contains(Run("Out PlayStoryGame {\"deckID\":\"d1\"}"), line => line.EndsWith("|Out|{\"name\":\"GetProfile\",\"value\":{\"id\":\"player-account\"}}"));
            }
            finally
            {
                State.GameType = GameType.Eternal;
            }
        }
    }

    public class MatchStartRules : GameTests
    {
        /// <summary>
        /// Each draft mode maps to a fixed pair of deck tags.
        /// </summary>
        [Theory]
        [InlineData("PhoenixPvEForge", "Forge", "LastForgeDeck")]
        [InlineData("Quest", "Arena", "SoloArena")]
        [InlineData("Conquest", "Arena", "VersusArena")]
        [InlineData("Chaos", "Arena", "ChaosArena")]
        public void ADraftModeTakesThePicksAsTheDeckWithItsTags(string mode, params string[] tags)
        {
            // previousPicks holds one array per pick. The deck takes the first card of each, so
            // [["1-1","1-2"],["1-3"]] yields 1-1 and 1-3.
            var update = $"In DraftStateUpdated {{\"state\":{{\"mode\":\"{mode}\",\"collection\":{{\"previousPicks\":[[\"1-1\",\"1-2\"],[\"1-3\"]]}}}}}}";
            Run(update);
            Assert.Equal(new[] { "1-1", "1-3" }, State.DraftPicks);
            // Draft picks alone create no player. The deck is built only after a match is found.
            Assert.Null(State.Player);

            Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}", update);
            var deck = (PrepopulatedDeck)State.Player.Deck;
            // Every pick counts once, giving {1-1:1, 1-3:1}.
            Assert.Equal(new Dictionary<string, int> { { "1-1", 1 }, { "1-3", 1 } }, deck.Cards);
            Assert.Equal(tags, deck.Tags);
        }

        [Theory]
        [InlineData("Forge", "LastForgeDeck")]
        [InlineData("Draft", "LastDraftDeck")]
        public void AReconnectRestoresTheTaggedDeck(string mode, string tag)
        {
            var tagged = new PrepopulatedDeck(new[] { "1-3" }) { Id = "t1" };
            tagged.AddTags(tag);
            State.Decks["t1"] = tagged;
            try
            {
                // Reconnecting in this mode reuses the stored deck carrying the mode's tag instead
                // of building a new one.
                Run($"In MatchFound {{\"gameID\":\"g1\",\"gameOptions\":{{\"ClientGameMode\":\"{mode}\",\"Reconnecting\":\"true\"}}}}");
            }
            finally
            {
                State.Decks.Remove("t1");
            }

            var deck = (PrepopulatedDeck)State.Player.Deck;
            Assert.Equal("t1", deck.Id);
            // The mode name is added after the existing tag.
            Assert.Equal(new[] { tag, mode }, deck.Tags);
            Assert.True(State.IsReconnecting);
        }

        [Fact]
        public void ALegendsTournamentIsItsOwnMode()
        {
            State.GameType = GameType.TheElderScrollsLegends;
            try
            {
                // A tournament definition id overrides the Casual handler.
                Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"gameHandler\":\"Casual\",\"tournamentDefID\":\"t\"}}");
            }
            finally
            {
                State.GameType = GameType.Eternal;
            }

            Assert.Equal("HydraTournament", State.GameMode);
        }
    }

    public class CardListRules : GameTests
    {
        /// <summary>
        /// Clears the cards, the avatars and the initialized flag, then calls InitializeCardsList,
        /// so the next commands see a list built for the given game type.
        /// </summary>
        private static void ReloadCards(GameType gameType)
        {
            State.GameType = gameType;
            State.IsCardsListInitialized = false;
            State.Cards.Clear();
            State.Avatars.Clear();
            State.InitializeCardsList();
        }

        [Fact]
        public void LegendsReadsTheCardTypeFromItsOwnAttribute()
        {
            List<string> lines;
            ReloadCards(GameType.TheElderScrollsLegends);
            try
            {
                // Card 1-3 has one tradable and one nontradable copy, which the collection answer
                // adds to {"1-3":2}.
                lines = Run("22|ImportDeck|1-3", "23|Collection", "In CollectionCountFound {\"collectionCountList\":[{\"archetypeID\":\"1-3\",\"tradable\":1,\"nontradable\":1}]}");
            }
            finally
            {
                ReloadCards(GameType.Eternal);
            }

            Assert.Equal("Done", Text(lines, "Command|22"));
            Assert.Contains(lines, line => line.Contains("\"AvatarPile\":[\"9-1\"]"));
            Assert.Equal("{\"1-3\":2}", Text(lines, "Command|23"));
        }
    }

    public class ErrorPaths : GameTests
    {
        [Fact]
        public void ImportDeckWithNoAvatarKnownIsLoggedAndNotAnswered()
        {
            // Copies the avatars before Clear empties the list, so the finally block can put them
            // back.
            var avatars = State.Avatars.ToList();
            State.Avatars.Clear();
            List<string> lines;
            try
            {
                lines = Run("20|ImportDeck|1-1");
            }
            finally
            {
                State.Avatars.AddRange(avatars);
            }

            // With no avatar known, ImportDeck 20 is only logged as unprocessable and gets no
            // command reply.
            Assert.Contains(lines, line => line.Contains("|Debug|Unprocessable message"));
            Assert.DoesNotContain(lines, line => line.Contains("|Command|20|"));
        }

        [Fact]
        public void CollectionBeforeTheCardListIsAnsweredWithAWait()
        {
            // Both the archetype list and the card-list flag are marked uninitialized, then set
            // back in finally so later tests see a ready card list.
            Archetypes.Find().Initialized = false;
            State.IsCardsListInitialized = false;
            List<string> lines;
            try
            {
                lines = Run("21|Collection", "In CollectionCountFound {\"collectionCountList\":[]}");
            }
            finally
            {
                Archetypes.Find().Initialized = true;
                State.IsCardsListInitialized = true;
            }

            // Collection 21 gets the wait text, even though a collection count arrives after it.
            Assert.Equal("Please wait until the game client is fully initialized.", Text(lines, "Command|21"));
        }
    }
}
