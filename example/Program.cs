/*
 * Runs the component in a console process. Start fills the game state and then calls
 * Hook.Initialize. Main then mixes commands from standard input with engine frames. A reader
 * thread queues each input line, and the main loop applies every queued line through Handle before
 * it runs one frame. The overlay text is printed whenever a frame draws something different from
 * the frame before.
 */
namespace DeckTracker.Example
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using dwd.core;
    using dwd.core.account;
    using dwd.core.archetypes;
    using dwd.core.attributes;
    using dwd.core.data.JSON;
    using dwd.core.localization;
    using dwd.core.session;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// The example game host: plays the game's part on the stand-ins under stubs/ and no more.
    /// Reads "In json", "Out json", "Scene name" and "Quit" from standard input.
    /// </summary>
    public static class Program
    {
        public static SessionProvider Session;

        public static void Main(string[] args)
        {
            // The first argument picks the product name, which Hook.Initialize turns into the game
            // type: "Eternal" gives Eternal, and any other name gives The Elder Scrolls Legends.
            Start(args.Length > 0 ? args[0] : "Eternal");
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    input.Add(line);
                }

                // At end of input Quit is queued, so closing standard input ends the host the same
                // way as a Quit command.
                input.Add("Quit");
            }) { IsBackground = true }.Start();

            var shown = "";
            while (true)
            {
                // TryTake never waits, so frames keep running while no input arrives, and every
                // line queued so far is handled before the next frame.
                while (input.TryTake(out var line))
                {
                    if (!Handle(line))
                    {
                        // Lines still queued after a Quit are never handled.
                        return;
                    }
                }

                Engine.RunFrame();
                // shown starts empty, so nothing is printed until a frame draws some text.
                if (Engine.DrawnText != shown)
                {
                    shown = Engine.DrawnText;
                    Console.Write("-- overlay --\n" + shown);
                }

                // Gives about 30 frames per second.
                Thread.Sleep(33);
            }
        }

        /// <summary>
        /// Fills the stand-ins as the game would have them, then starts the component.
        /// </summary>
        public static void Start(string productName)
        {
            Application.productName = productName;
            Application.version = "1.0.0";
            Session = new SessionProvider { Initialized = true };
            Session.Session.Version = "server-1";
            Finder.Register(Session);
            Finder.Register(new AccountProvider { Initialized = true, Account = new Account { Username = "player", Id = new AccountID("player-account") } });
            LoadCards(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cards.json"));
            // Called last because it reads the productName and version set above.
            Hook.Initialize();
        }

        /// <summary>
        /// False once the application has quit.
        /// </summary>
        public static bool Handle(string line)
        {
            // Only the first space splits, so the JSON after the command word keeps its own
            // spaces; a line with an unknown first word does nothing and returns true.
            var split = line.Split(new[] { ' ' }, 2);
            switch (split[0])
            {
                case "In":
                    Session.Receive(JSON.Deserialize<Dictionary<string, object>>(split[1]));
                    break;
                case "Out":
                    Session.Write(JSON.Deserialize<Dictionary<string, object>>(split[1]));
                    break;
                case "Scene":
                    SceneManager.LoadScene(split[1]);
                    break;
                case "Quit":
                    Engine.Quit();
                    return false;
            }

            return true;
        }

        /// <summary>
        /// An attribute value {"id": ...} is a localizable text.
        /// </summary>
        private static void LoadCards(string path)
        {
            var data = JSON.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
            foreach (var text in (Dictionary<string, object>)data["strings"])
            {
                LocalizableText.Strings[text.Key] = (string)text.Value;
            }

            var archetypes = Archetypes.Find();
            foreach (var archetype in (Dictionary<string, object>)data["archetypes"])
            {
                var attributes = new AttributeList();
                foreach (var attribute in (Dictionary<string, object>)archetype.Value)
                {
                    // An object value becomes a LocalizableText for its "id", and any other value
                    // is kept as parsed. For example, "10140": {"id": "x"} gives attribute 10140
                    // as the text with id x, which Card reads as its name. Each key must parse as
                    // an int.
                    var value = attribute.Value is Dictionary<string, object> text ? new LocalizableText((string)text["id"]) : attribute.Value;
                    attributes.Add(new AttributeValue(int.Parse(attribute.Key), value));
                }

                archetypes.All[archetype.Key] = attributes;
            }

            archetypes.Initialized = true;
        }
    }
}
