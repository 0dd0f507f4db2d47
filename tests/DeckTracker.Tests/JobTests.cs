/*
 * Drives the example component through Game.Run and checks three things: the lines its socket
 * client receives, the static State, and Engine.DrawnText for the overlay. Game.Run plays scripted
 * game traffic, client commands and host lines, then runs frames until a ping is answered. Every
 * test first gets the GameTests reset: out of a game, with deck d1 known. State is shared by all
 * tests, so tests that would leave Archetypes.Initialized or State.AccountId changed for later
 * tests set them back before they end.
 */
namespace DeckTracker.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;

    using DeckTracker.Example;
    using dwd.core.archetypes;
    using dwd.core.attributes;
    using dwd.core.localization;
    using JsonFx.Json;
    using Newtonsoft.Json.Linq;
    using UnityEngine;
    using Xunit;
    using static Game;

    /// <summary>
    /// One test for each job of the component.
    /// </summary>
    public class JobTests : GameTests
    {
        [Fact]
        public void StartServesTheGamePortAndQuitStopsIt()
        {
            // This host is a separate process run under mono for TheElderScrollsLegends, and the
            // test expects it on port 50001. The shared in-process component uses 50002, so the
            // two never compete for a port.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeckTracker.Example.exe")}\" TheElderScrollsLegends")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // The port is busy at first: the component logs that and listens once it is free.
            var busy = new TcpListener(System.Net.IPAddress.Loopback, 50001);
            // Taking port 50001 first makes the host's first bind fail, so the test can check that
            // the failure is reported and that listening is retried.
            busy.Start();
            using (var host = Process.Start(start))
            {
                // The sleep gives the host time to start and to fail on the busy port before the
                // port is freed.
                System.Threading.Thread.Sleep(3000);
                busy.Stop();
                // Connect retries every 100 ms, for up to 100 failures, until the host listens.
                var client = Connect(50001);
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                writer.WriteLine("1|Ping");
                // The bind error was logged before any client was connected, yet it is expected as
                // the first line this client reads, so logged lines must be kept until a client
                // connects.
                Assert.Contains("|Debug|System.Net.Sockets.SocketException", reader.ReadLine());
                // Skips whatever else was queued until the answer to ping 1 arrives.
                while (!reader.ReadLine().EndsWith("|Command|1|Pong"))
                {
                }

                // A host line starting with In is treated as received game traffic: it is echoed
                // first, and then the component's own GetDeckList request follows.
                host.StandardInput.WriteLine("In {\"name\":\"Hello\"}");
                Assert.EndsWith("|In|{\"name\":\"Hello\"}", reader.ReadLine());
                Assert.EndsWith("|Out|{\"name\":\"GetDeckList\"}", reader.ReadLine());
                // Quit must be reported to the client, end the process within 10 seconds, close
                // the stream (ReadLine gives null) and stop the listener.
                host.StandardInput.WriteLine("Quit");
                Assert.EndsWith("|Quit|", reader.ReadLine());
                Assert.True(host.WaitForExit(10000));
                Assert.Null(reader.ReadLine());
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 50001));
            }
        }

        [Fact]
        public void PingIsAnsweredPong()
        {
            // The answer echoes the client's id 7 after a leading numeric field.
            Assert.Contains(Run("7|Ping"), line => Regex.IsMatch(line, @"^\d+\|Command\|7\|Pong$"));
        }

        [Fact]
        public void ConfigMergesKeysAndDebugTurnsOnDebugLines()
        {
            // Debug is removed first, so the absence of the ResetGame debug line here shows that
            // the later Config command is what turned it on.
            State.Config.Remove("debug");
            Assert.DoesNotContain(Run("Scene Menu"), line => line.Contains("|Debug|ResetGame"));

            Assert.EndsWith("|Command|1|Done", Run("1|Config|{\"a\":1,\"debug\":true}").Single());
            // The second Config adds b while a stays, so keys are merged into the existing config
            // rather than replacing it.
            Run("2|Config|{\"b\":{\"c\":[2]}}");

            // JSON numbers come back as long (1L) and arrays as List<object>, because of how the
            // JSON reader turns values into plain objects.
            Assert.Equal(1L, State.Config["a"]);
            Assert.Equal(new List<object> { 2L }, ((Dictionary<string, object>)State.Config["b"])["c"]);
            Assert.Contains(Run("Scene Menu"), line => line.Contains("|Debug|ResetGame"));
        }

        [Fact]
        public void SendWritesTheSimpleMessage()
        {
            // Send writes a message that carries only the given name, which the client sees echoed
            // as an Out line, and the command is answered Done.
            var lines = Run("3|Send|GetLeaderboard");

            Assert.Contains(lines, line => line.EndsWith("|Out|{\"name\":\"GetLeaderboard\"}"));
            Assert.Equal("Done", Text(lines, "Command|3"));
        }

        [Fact]
        public void ArchetypesGivesEachAttributeOrNothingBeforeTheyAreReady()
        {
            // The answer maps each archetype id to its attributes, keyed by attribute number as a
            // string.
            var archetypes = JObject.Parse(Text(Run("4|Archetypes"), "Command|4"));
            Assert.Equal("Ember Sigil", (string)archetypes["1-1"]["10140"]);
            Assert.Equal("Power", (string)archetypes["1-1"]["103050"]);

            // Before the archetypes are ready, the answer is empty text. The finally block sets
            // Initialized back, since the flag is static and later tests need the archetypes.
            Archetypes.Find().Initialized = false;
            try
            {
                Assert.Equal("", Text(Run("5|Archetypes"), "Command|5"));
            }
            finally
            {
                Archetypes.Find().Initialized = true;
            }
        }

        [Fact]
        public void DeckStatsAreShownByTheOverlay()
        {
            // Run's frames let the overlay draw the stats into Engine.DrawnText.
            Run("6|DeckStats|{\"totalWinRate\":\"55%\",\"againstClass\":\"Fire\",\"againstWinRate\":\"40%\"}");

            Assert.Contains("Win rate: 55%", Engine.DrawnText);
            Assert.Contains("Against Fire: 40%", Engine.DrawnText);
        }

        [Fact]
        public void CollectionAnswersWithTheKnownCardsCounted()
        {
            // Collection does not answer at once: it asks the server with GetCollectionCount and
            // keeps the command id for the reply.
            Assert.Contains(Run("8|Collection"), line => line.EndsWith("|Out|{\"name\":\"GetCollectionCount\"}"));

            // Each card's count is tradable plus nontradable: 1-1 gives 1 + 2 = 3. 1-2 totals 0
            // and is left out. x is left out despite its 4, since only known cards are counted.
            var counts = "[{\"archetypeID\":\"1-1\",\"tradable\":1,\"nontradable\":2},{\"archetypeID\":\"1-2\",\"tradable\":0,\"nontradable\":0},{\"archetypeID\":\"x\",\"tradable\":4,\"nontradable\":0}]";
            var lines = Run("In CollectionCountFound {\"collectionCountList\":" + counts + "}");

            Assert.Equal("{\"1-1\":3}", Text(lines, "Command|8"));
            // Once answered, the pending command id is cleared, so a later CollectionCountFound
            // answers nothing.
            Assert.Null(State.CollectionCommandId);
        }

        [Fact]
        public void ImportDeckSavesTheDeckWithAnAvatar()
        {
            // The parameter is either name|cards or cards alone. Without a name the deck is saved
            // as "Imported Deck".
            var lines = Run("9|ImportDeck|Mine|1-1,1-2", "10|ImportDeck|1-3");

            // Each SaveDeck line's third |-separated field is the written message; its value.deck
            // is the saved deck.
            var saved = lines.Where(line => line.Contains("|Out|{\"name\":\"SaveDeck\"")).Select(line => JObject.Parse(line.Split(new[] { '|' }, 3)[2])["value"]["deck"]).ToList();
            Assert.Equal(new[] { "Mine", "Imported Deck" }, saved.Select(deck => (string)deck["deckName"]));
            Assert.Equal(new[] { "1-1", "1-2" }, saved[0]["piles"]["GeneralPile"].Values<string>());
            Assert.Equal(new[] { "9-1" }, saved[0]["piles"]["AvatarPile"].Values<string>());
            Assert.Equal("Done", Text(lines, "Command|10"));
        }

        [Fact]
        public void LeavingThePlaymatResetsTheGame()
        {
            // The game id set by MatchFound survives moving between the two playmat scenes, and
            // each scene change is forwarded as a Scene line.
            var lines = Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}", "Scene Playmat", "Scene Playmat_Hydra");

            Assert.Equal(new[] { "Playmat", "Playmat_Hydra" }, lines.Where(line => line.Contains("|Scene|")).Select(line => line.Split('|')[2]));
            Assert.Equal("g1", State.CurrentGameId);
            Run("Scene Menu");
            Assert.Null(State.CurrentGameId);
        }

        /// <summary>
        /// One field of each kind the JSON writer must handle specially: a JsonFx JsonName rename,
        /// a DateTime, a LocalizableText, a Tuple and an IAttribute.
        /// </summary>
        public class ClientMessage
        {
            [JsonName("deckID")]
            public string DeckId = "d9";
            public DateTime Time = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            public LocalizableText Text = new LocalizableText("card.kindle");
            public Tuple<int, string> Pair = Tuple.Create(1, "a");
            public IAttribute Attribute = new AttributeValue(10000, "1-1") { ModValue = 2 };
        }

        [Fact]
        public void GameTrafficIsWrittenAsJson()
        {
            var message = new Dictionary<string, object> { { "name", "Client" }, { "value", new ClientMessage() } };
            // The same message goes in both directions. Run with no lines then only settles, so
            // both echoes are collected.
            Program.Session.Receive(message);
            Program.Session.Write(message);
            var lines = Run();

            // 1970-01-02 UTC is one day after the epoch, so Time is 86400000 ms. deckID comes from
            // JsonName. Text adds displayText from the string table. The Tuple becomes an array.
            // The attribute is written as its name, value and modValue.
            var json = "{\"name\":\"Client\",\"value\":{\"deckID\":\"d9\",\"Time\":86400000,\"Text\":{\"id\":\"card.kindle\",\"displayText\":\"Kindle\"},\"Pair\":[1,\"a\"],\"Attribute\":{\"name\":10000,\"value\":\"1-1\",\"modValue\":2}}}";
            Assert.Equal(json, Text(lines, "In"));
            Assert.Equal(json, Text(lines, "Out"));
        }

        [Fact]
        public void KnownDecksFollowTheServer()
        {
            // With no deck known, entering the menu asks the server for the deck list.
            State.Decks.Clear();
            Assert.Contains(Run("Scene Menu"), line => line.EndsWith("|Out|{\"name\":\"GetDeckList\"}"));

            var deck2 = Deck1.Replace("d1", "d2");
            // Deck1 holds 1-1 twice, so the stored count is 2.
            Run("In OnlineDecksFound {\"decks\":[" + Deck1 + "," + deck2 + "]}");
            Assert.Equal(new[] { "d1", "d2" }, State.Decks.Keys);
            Assert.Equal(2, State.Decks["d1"].Cards["1-1"]);

            // Saving d1 with one 1-1 replaces it (count 1), saving d3 adds it, and deleting d2
            // removes it.
            Run("In DeckSaved {\"deck\":" + Deck1.Replace("\"1-1\",\"1-1\"", "\"1-1\"") + "}", "In DeckSaved {\"deck\":" + Deck1.Replace("d1", "d3") + "}", "In DeckDeleted {\"deckID\":\"d2\"}");
            Assert.Equal(new[] { "d1", "d3" }, State.Decks.Keys);
            Assert.Equal(1, State.Decks["d1"].Cards["1-1"]);

            // A full list replaces all known decks: d1 and d3 are dropped.
            Run("In OnlineDecksFound {\"decks\":[" + deck2 + "]}");
            Assert.Equal(new[] { "d2" }, State.Decks.Keys);
        }

        [Fact]
        public void AccountIdComesFromTheProviderOrTheFirstProfile()
        {
            // With no id yet, entering the menu takes it from the account provider, which holds
            // Player.
            State.AccountId = null;
            Run("Scene Menu");
            Assert.Equal(Player, State.AccountId);

            State.AccountId = null;
            // The first of Profile and AccountPropertiesUpdated sets the id, and the later one
            // does not overwrite it, whichever comes first.
            Run("In Profile {\"accountID\":\"p1\"}", "In AccountPropertiesUpdated {\"accountID\":\"p2\"}");
            Assert.Equal("p1", State.AccountId);

            State.AccountId = null;
            Run("In AccountPropertiesUpdated {\"accountID\":\"p2\"}", "In Profile {\"accountID\":\"p1\"}");
            Assert.Equal("p2", State.AccountId);

            // Entering the menu again puts Player back as the account id for later tests.
            State.AccountId = null;
            Run("Scene Menu");
        }

        [Fact]
        public void LeagueRanksGiveThePlayersRank()
        {
            // LeagueRanks sets every league, then LeagueRank updates only Constructed, from 3 to
            // 5; Draft keeps 9.
            Run("In LeagueRanks {\"leaguesInfo\":{\"Constructed\":{\"newScore\":3},\"Draft\":{\"newScore\":9}}}", "In LeagueRank {\"league\":\"Constructed\",\"leagueInfo\":{\"newScore\":5}}");
            Assert.Equal(5, State.LeagueRanks["Constructed"]);
            Assert.Equal(9, State.LeagueRanks["Draft"]);

            // A Versus game with the player first on the board gives PlayerRank the Constructed
            // rank, 5.
            Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"ClientGameMode\":\"Versus\"}}", Board(Player, "opp", Attribute(400645, "\"Gold\"")));
            Assert.Equal(5, State.PlayerRank);
        }

        /// <summary>
        /// Each case starts a match with deck d1, either inline or by id looked up among the known
        /// decks. Space-less entries are the tags the deck must carry.
        /// </summary>
        [Theory]
        [InlineData("Out RequestQueueMatch {\"deck\":" + Deck1 + "}")]
        [InlineData("Out RequestSinglePlayerMatch {\"deck\":" + Deck1 + "}")]
        [InlineData("Out PhoenixRequestSinglePlayerMatch {\"deck\":" + Deck1 + "}")]
        [InlineData("Out RequestMatchWithSpecificClient {\"deck\":" + Deck1 + "}")]
        [InlineData("Out AcceptMatchWithSpecificClient {\"deck\":" + Deck1 + "}")]
        [InlineData("Out HydraCampaignActivateGameNode {\"deck\":" + Deck1 + "}")]
        [InlineData("Out CampaignPlayGame {\"deckID\":\"d1\"}")]
        [InlineData("Out MicroCampaignPlayGame {\"deckID\":\"d1\"}")]
        [InlineData("Out PlayStoryGame {\"deckID\":\"d1\"}")]
        [InlineData("Out PhoenixStartAsyncTournamentGame {\"deckID\":\"d1\"}")]
        [InlineData("Out StartAsyncTournamentGame {\"deckID\":\"d1\"}")]
        [InlineData("Out PlayDraftGame {\"deck\":\"d1\"}", "Draft", "LastDraftDeck")]
        [InlineData("In SurvivalModeStatus {\"status\":{\"playerDeck\":\"d1\"}}", "Out SurvivalModePlayGame")]
        [InlineData("Out SurvivalModeStart {\"deck\":\"d1\"}", "Out SurvivalModePlayGame")]
        [InlineData("Out JoinAsyncTournament {\"deckID\":\"d1\"}", "Out SurvivalModePlayGame")]
        [InlineData("In AsyncTournamentJoined {\"deck\":" + Deck1 + "}", "Out StartAsyncTournamentGame")]
        [InlineData("In ActiveAsyncTournaments {\"tournamentProgress\":[{\"deck\":" + Deck1 + "}]}")]
        [InlineData("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}", "In DraftStateUpdated {\"state\":{\"mode\":\"PhoenixPvPDraft\",\"modeInfo\":{\"currentDeck\":" + Deck1 + "}}}", "Draft", "LastDraftDeck")]
        public void ThePlayersDeckIsSetAtMatchStart(params string[] lines)
        {
            // Only entries containing a space are played. A second entry such as "Out
            // SurvivalModePlayGame" is the step that actually starts the game.
            Run(lines.Where(line => line.Contains(' ')).ToArray());

            // The player's deck is prepopulated from d1 (two 1-1). The opponent's is built
            // incrementally from what is seen.
            var deck = (PrepopulatedDeck)State.Player.Deck;
            Assert.Equal("d1", deck.Id);
            Assert.Equal(2, deck.Cards["1-1"]);
            Assert.Equal(lines.Where(line => !line.Contains(' ')), deck.Tags);
            Assert.IsType<IncrementalDeck>(State.Opponent.Deck);
        }

        [Fact]
        public void HydraPlayDraftGameStartsTheGame()
        {
            // With no game id in this message, the current id becomes the empty Guid.
            Run("Out HydraPlayDraftGame");

            Assert.Equal(Guid.Empty.ToString(), State.CurrentGameId);
        }

        [Fact]
        public void MatchFoundRecordsTheGame()
        {
            // The start timestamp, in Unix milliseconds, must lie between the times taken before
            // and after the match is found.
            var before = DateTime.UtcNow.ToUnixTimeMilliseconds();
            Run("In MatchFound {\"gameID\":\"g5\",\"gameOptions\":{\"ClientGameMode\":\"Draft\"}}");

            Assert.Equal("g5", State.CurrentGameId);
            Assert.Equal("Draft", State.GameMode);
            Assert.InRange(State.CurrentGameStartTimestamp, before, DateTime.UtcNow.ToUnixTimeMilliseconds());
            Assert.False(State.IsReconnecting);
        }

        [Fact]
        public void TheOverlayShowsTheCardsLeftInTheDeck()
        {
            // The overlay lists Deck1's four cards by count and name, including 1-3, which the
            // board's deck does not hold, so it is drawn from the player's deck list.
            Run("Out RequestQueueMatch {\"deck\":" + Deck1 + "}", Board(Player, "opp"));
            Assert.Equal("2 Ember Sigil\n1 Torch Bearer\n1 Ash Hound\n", Engine.DrawnText.Replace("\r", ""));

            // c1 is a 1-1, so moving it to the hand drops Ember Sigil from 2 to 1. The dirty flag
            // is cleared once the redraw is done.
            Run(Sequence("EntityMoved", "{\"entityID\":\"c1\",\"destinationID\":\"hand\"}"));
            Assert.Equal("1 Ember Sigil\n1 Torch Bearer\n1 Ash Hound\n", Engine.DrawnText.Replace("\r", ""));
            Assert.False(State.IsBoardStateDirty);
        }

        [Fact]
        public void ACompletedGameIsReported()
        {
            // opp is in the GameEnded loserMap with Concede, which becomes the report's
            // lossReason.
            Run("Out RequestQueueMatch {\"deck\":" + Deck1 + "}", "In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{\"ClientGameMode\":\"Versus\"}}", Board(Player, "opp"), Sequence("GameEnded", "{\"loserMap\":{\"opp\":\"Concede\"}}"));
            var lines = Run("In PhoenixGameCompleted {\"gameID\":\"g1\",\"gameType\":\"Ranked\",\"gameResults\":{\"player-account\":\"Win\"}}");

            var game = JObject.Parse(Text(lines, "Game"));
            Assert.Equal(new object[] { "g1", "Ranked", "Win", "Concede", "1.0.0", "server-1", "Versus" }, new[] { "id", "type", "result", "lossReason", "version", "serverVersion", "mode" }.Select(key => (string)game[key]));
            Assert.Equal(Player, (string)game["player"]["id"]);
            // The player's cards come from deck d1; the opponent's come from the cards seen on the
            // board, here only 1-4.
            Assert.Equal(new[] { "1-1", "1-1", "1-2", "1-3" }, game["player"]["deck"]["cards"].Values<string>());
            Assert.Equal(new[] { "1-4" }, game["opponent"]["deck"]["cards"].Values<string>());
            Assert.True((long)game["startTime"] <= (long)game["endTime"]);
            // Reporting the game clears the player.
            Assert.Null(State.Player);

            // A HydraGameCompleted reports the game in the same way.
            Run("Out RequestQueueMatch {\"deck\":" + Deck1 + "}");
            lines = Run("In HydraGameCompleted {\"gameID\":\"g2\",\"gameType\":\"Casual\",\"gameResults\":{\"player-account\":\"Loss\"}}");
            Assert.Equal("Loss", (string)JObject.Parse(Text(lines, "Game"))["result"]);
        }

        [Fact]
        public void AValidatedGameWithAResultIsWrittenAsAReplay()
        {
            Run("Out SurvivalModeStart {\"deck\":\"d1\"}", "Out RequestQueueMatch {\"deck\":" + Deck1 + "}");
            var lines = Run("In MatchFound {\"gameID\":\"g1\",\"gameOptions\":{}}", Board(Player, "opp"), "In PhoenixGameCompleted {\"gameID\":\"g1\",\"gameResults\":{\"player-account\":\"Win\"}}");

            // The replay is the list of recorded traffic, ending with a Game record whose message
            // equals the reported Game line.
            var replay = JArray.Parse(Text(lines, "Replay"));
            Assert.Equal(new[] { "Out", "Out", "Out", "In", "In", "In", "Game" }, replay.Select(record => (string)record["type"]));
            Assert.Equal("{\"name\":\"PhoenixRequestLeagueInfo\"}", (string)replay[1]["message"]);
            Assert.Equal("{\"name\":\"PhoenixGetProfile\",\"value\":{\"name\":\"player\"}}", (string)replay[2]["message"]);
            Assert.Equal(Text(lines, "Game"), (string)replay[6]["message"]);
        }

        [Fact]
        public void ErrorsAreLoggedAndTheDispatcherGoesOn()
        {
            State.Config.Remove("debug");
            // This message has no name. Together with the SequenceMessage without msg and the
            // unknown command Dance, it must yield one Unsupported and two Unprocessable debug
            // lines, even with debug off. Run's ping still being answered shows that the
            // dispatcher goes on.
            Program.Session.Receive(new Dictionary<string, object> { { "value", 1 } });
            var lines = Run("In SequenceMessage {}", "11|Dance");

            Assert.Contains(lines, line => line.Contains("|Debug|Unsupported message"));
            Assert.Equal(2, lines.Count(line => line.Contains("|Debug|Unprocessable message")));
        }
    }
}
