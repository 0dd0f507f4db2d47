[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DeckTracker.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Threading;

    using DeckTracker.Example;
    using UnityEngine;

    /// <summary>
    /// Each test starts out of a game, with no replay open and deck d1 known (so the deck list is
    /// not asked for).
    /// </summary>
    public abstract class GameTests
    {
        protected GameTests()
        {
            Game.Run("Scene Menu", "In MatchQueueLeft", "In DeckSaved {\"deck\":" + Game.Deck1 + "}");
        }
    }

    /// <summary>
    /// The one component of this test process, started by the example host as the game starts
    /// it, and a client on its port. The component's state is static, so tests run one at a time.
    /// </summary>
    public static class Game
    {
        public const string Player = "player-account";
        public const string Deck1 = "{\"deckID\":\"d1\",\"deckName\":\"Fire\",\"piles\":{\"GeneralPile\":[\"1-1\",\"1-1\",\"1-2\",\"1-3\"]}}";
        private static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        private static readonly StreamWriter Writer;
        private static int commandId = 1000;

        static Game()
        {
            Program.Start("Eternal");
            var client = Connect(50002);
            Writer = new StreamWriter(client.GetStream());
            var reader = new StreamReader(client.GetStream());
            new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Lines.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A client of the component listening on that port, once it listens.
        /// </summary>
        public static TcpClient Connect(int port)
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Plays each line in order, "In Name {value}" and "Out Name {value}" as game traffic,
        /// "id|Command|parameter" as the client, anything else as the host's own line, then runs
        /// frames until all is handled. Returns the lines the client received meanwhile.
        /// </summary>
        public static List<string> Run(params string[] lines)
        {
            var received = new List<string>();
            foreach (var line in lines)
            {
                var split = line.Split(new[] { ' ' }, 3);
                if (char.IsDigit(line[0]))
                {
                    Send(line);
                    received.AddRange(Settle());
                }
                else if (split[0] == "In" || split[0] == "Out")
                {
                    Program.Handle($"{split[0]} {{\"name\":\"{split[1]}\",\"value\":{(split.Length == 3 ? split[2] : "{}")}}}");
                }
                else
                {
                    Program.Handle(line);
                }
            }

            received.AddRange(Settle());
            return received;
        }

        /// <summary>
        /// The text of the one received line of that type (and command id): what follows its prefix.
        /// </summary>
        public static string Text(List<string> lines, string type)
        {
            return lines.Single(line => line.Contains($"|{type}|")).Split(new[] { $"|{type}|" }, 2, StringSplitOptions.None)[1];
        }

        public static string Sequence(string name, string value)
        {
            return $"In SequenceMessage {{\"msg\":{{\"name\":\"{name}\",\"value\":{value}}}}}";
        }

        public static string Entity(string id, string owner, string attributes, params string[] children)
        {
            return $"{{\"entityID\":\"{id}\",\"owningPlayerID\":\"{owner}\",\"attributes\":[{attributes}],\"children\":[{string.Join(",", children)}]}}";
        }

        public static string Attribute(int name, string value)
        {
            return $"{{\"name\":{name},\"value\":{value}}}";
        }

        /// <summary>
        /// Two players; the first one's deck holds two copies of 1-1 and one 1-2, beside an empty hand;
        /// the second one's holds 1-4.
        /// </summary>
        public static string Board(string first, string second, string firstAttributes = "")
        {
            var deck = Entity("deck", first, Attribute(10140, "{\"id\":\"deck\"}"), Entity("c1", first, Attribute(10000, "\"1-1\"")), Entity("c2", first, Attribute(10000, "\"1-1\"")), Entity("c3", first, Attribute(10000, "\"1-2\"")));
            var hand = Entity("hand", first, Attribute(10140, "{\"id\":\"hand\"}"));
            var secondDeck = Entity("deck2", second, Attribute(10140, "{\"id\":\"deck\"}"), Entity("o1", second, Attribute(10000, "\"1-4\"")));
            var root = Entity("root", "", "", Entity("p1", first, firstAttributes, deck, hand), Entity("p2", second, "", secondDeck));
            return Sequence("SerializedGameState", $"{{\"playerAccounts\":[\"{first}\",\"{second}\"],\"entities\":{root}}}");
        }

        private static void Send(string command)
        {
            Writer.WriteLine(command);
            Writer.Flush();
        }

        /// <summary>
        /// Pings twice, so that what the messages handled first wrote out in turn is handled too.
        /// </summary>
        private static List<string> Settle()
        {
            var received = Ping();
            received.AddRange(Ping());
            return received;
        }

        /// <summary>
        /// Pings, and runs frames until the answer comes: what was queued before is handled by then.
        /// </summary>
        private static List<string> Ping()
        {
            var pong = $"|Command|{++commandId}|Pong";
            Send($"{commandId}|Ping");
            var received = new List<string>();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                Engine.RunFrame();
                while (Lines.TryTake(out var line, 5))
                {
                    if (line.EndsWith(pong))
                    {
                        return received;
                    }

                    received.Add(line);
                }
            }

            throw new TimeoutException("No answer to " + pong + " after " + string.Join("\n", received));
        }
    }
}
