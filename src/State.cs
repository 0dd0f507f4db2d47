/*
 * Holds the tracker's process-wide state as static fields: config, version strings, the card
 * catalogue, known decks, both players and the current game's entities. ResetGame clears the
 * per-game fields, while the catalogue, decks and config persist. SetStartGameDeck creates the
 * player with a starting deck and the opponent with an incremental deck, each only if not already
 * set. InitializeCardsList fills Cards and Avatars once from an archetype registry reached by
 * reflection through GetArchetypes. It does nothing until that registry reports it is initialized.
 */
namespace DeckTracker
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using dwd.core.attributes;
    using dwd.core.data.JSON;

    public static class State
    {
        static State()
        {
            DeckTrackerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// True whenever the config contains a debug key, whatever its value.
        /// </summary>
        public static bool DebugMode => Config.ContainsKey("debug");

        public static GameType GameType;
        public static readonly string DeckTrackerVersion;
        public static string GameVersion;
        public static string ServerVersion;
        public static bool IsCardsListInitialized;
        public static int? CollectionCommandId;
        public static readonly SafeDictionary<string, Card> Cards = new SafeDictionary<string, Card>();
        public static readonly SafeDictionary<string, PrepopulatedDeck> Decks = new SafeDictionary<string, PrepopulatedDeck>();
        public static readonly List<string> Avatars = new List<string>();
        public static string ActiveScene;
        public static string AccountId;
        public static bool IsReconnecting;
        public static PlayerState Player;
        public static PlayerState Opponent;
        public static readonly SafeDictionary<string, EntityComponent> Entities = new SafeDictionary<string, EntityComponent>();
        public static bool IsBoardStateDirty;
        public static string CurrentGameId;
        public static string GameMode;
        public static readonly SafeDictionary<string, long> LeagueRanks = new SafeDictionary<string, long>();
        public static long? PlayerRank;
        public static long CurrentGameStartTimestamp;
        public static string SurvivalModeDeckId;
        public static IEnumerable<string> DraftPicks;
        public static string LossReason;
        public static string TotalWinRate;
        public static string AgainstClass;
        public static string AgainstWinRate;
        public static readonly SafeDictionary<string, object> Config = new SafeDictionary<string, object>();
        public static bool IsConfigLoaded;
        public static bool NewConfigLoaded;
        /// <summary>
        /// The registry instance and its getters are cached after the first lookup.
        /// </summary>
        private static object archetypesInstance;
        private static MethodInfo archetypesInitializedMethodInfo;
        private static MethodInfo archetypesGetAllMethodInfo;

        public static void ResetGame()
        {
            Logger.Log("ResetGame");
            // Clearing Player and Opponent lets the next SetStartGameDeck create fresh ones.
            Opponent = null;
            Player = null;
            Entities.Clear();
            CurrentGameId = null;
            GameMode = null;
            PlayerRank = null;
            CurrentGameStartTimestamp = 0;
            IsReconnecting = false;
            LossReason = null;
            AgainstWinRate = null;
            AgainstClass = null;
            TotalWinRate = null;
            IsBoardStateDirty = false;
        }

        public static void SetStartGameDeck(string deckId)
        {
            Logger.Log($"SetStartGameDeck with deck {deckId}");

            // A null or unknown id is ignored, leaving Player and Opponent as they are.
            if (deckId != null && Decks.ContainsKey(deckId))
            {
                SetStartGameDeck(Decks[deckId]);
            }
        }

        public static void SetStartGameDeck(object serializedDeck)
        {
            if (serializedDeck == null)
            {
                return;
            }

            var originalDeck = serializedDeck as PrepopulatedDeck;
            var originalCards = serializedDeck as IEnumerable<string>;
            // A PrepopulatedDeck gets a new PrepopulatedDeck built from it, and a string sequence
            // is passed as card ids. Anything else goes to the PrepopulatedDeck constructor as it
            // is.
            var startGameDeck = originalDeck != null ? new PrepopulatedDeck(originalDeck) : originalCards != null ? new PrepopulatedDeck(originalCards) : new PrepopulatedDeck(serializedDeck);
            Logger.Log($"SetStartGameDeck ({startGameDeck.Cards.Count} unique cards): Player is " + (Player != null ? "not " : "") + "null, Opponent is " + (Opponent != null ? "not " : "") + "null");
            // An existing player or opponent is kept, so a second call in the same game doesn't
            // replace its deck.
            if (Player == null)
            {
                Player = new PlayerState() { Deck = startGameDeck };
            }

            if (Opponent == null)
            {
                Opponent = new PlayerState() { Deck = new IncrementalDeck() };
            }
        }

        public static Dictionary<string, IHasAttributes> GetArchetypes()
        {
            if (archetypesInitializedMethodInfo == null || archetypesGetAllMethodInfo == null)
            {
                // Loaded by name from the sausage-core assembly, and throws if it is absent. Find
                // is called as a static method with no arguments to get the instance.
                var archetypesType = Type.GetType("dwd.core.archetypes.Archetypes,sausage-core", true);
                archetypesInstance = archetypesType.GetMethod("Find", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                archetypesInitializedMethodInfo = archetypesType.GetMethod("get_Initialized", BindingFlags.Public | BindingFlags.Instance);
                archetypesGetAllMethodInfo = archetypesType.GetMethod("get_All", BindingFlags.Public | BindingFlags.Instance);
            }

            // Returns null while the registry isn't initialized, and InitializeCardsList then
            // simply returns without setting its flag.
            if (!(bool)archetypesInitializedMethodInfo.Invoke(archetypesInstance, null))
            {
                return null;
            }

            var dict = new Dictionary<string, IHasAttributes>();
            var all = (System.Collections.IEnumerable)archetypesGetAllMethodInfo.Invoke(archetypesInstance, null);
            foreach (var pair in all)
            {
                // Each entry's Key and Value are read through reflection, and keys are turned into
                // strings. A repeated key string overwrites the earlier entry.
                var key = pair.GetType().GetProperty("Key", BindingFlags.Instance | BindingFlags.Public).GetValue(pair, null).ToString();
                var value = (IHasAttributes)pair.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Public).GetValue(pair, null);
                dict[key] = value;
            }

            return dict;
        }

        public static void InitializeCardsList()
        {
            // The flag is set only after a full pass, so calls made before the registry is ready
            // try again later.
            if (IsCardsListInitialized)
            {
                return;
            }

            var dict = GetArchetypes();
            if (dict == null)
            {
                return;
            }

            foreach (var pair in dict)
            {
                // Supported archetypes become cards. The others are added to Avatars when an
                // attribute, whose id depends on GameType, has the string value Avatar.
                if (Card.IsSupported(pair.Value))
                {
                    Cards[pair.Key] = new Card(pair.Value);
                }
                else
                {
                    if (pair.Value.GetAttribute(GameType == GameType.TheElderScrollsLegends ? 400060 : 103050)?.Value?.ToString() == "Avatar")
                    {
                        Avatars.Add(pair.Key);
                    }
                }
            }

            IsCardsListInitialized = true;
        }
    }
}
