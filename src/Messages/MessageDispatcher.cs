/*
 * Runs the tracker's message loop on a persistent Unity object. OnMessage only enqueues
 * timestamped records under a lock. Update dequeues one record per frame, logs it, and sends
 * client commands to OnClientCommand and named messages to the IMessageHandler registered under
 * that name. Each handler's ReplayBehavior drives one replay recording: Start opens it, Validate
 * and Invalidate set its validity, and Stop or Invalidate close it. A closed recording is logged
 * only when it is valid, a game result was saved and the game was not a reconnect. Config saving
 * and periodic session refresh run alongside.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using dwd.core;
using dwd.core.account;
using dwd.core.data.JSON;
using dwd.core.session;
using UnityEngine;
using UnityEngine.SceneManagement;


using SimpleJson;

namespace DeckTracker.Messages
{
	public class MessageDispatcher : MonoBehaviour
	{
		/// <summary>
		/// The single dispatcher object. Initialize replaces it when it is missing or inactive.
		/// </summary>
		private static GameObject messageDispatcher;
		/// <summary>
		/// Shared by OnMessage and Update, and every access locks the queue itself.
		/// </summary>
		private static readonly Queue<ReplayRecord> MessageQueue = new Queue<ReplayRecord>();

		/// <summary>
		/// Keyed by MessageName and filled once in Start by reflection.
		/// </summary>
		private readonly IDictionary<string, IMessageHandler> messageHandlers = new Dictionary<string, IMessageHandler>();
		/// <summary>
		/// Used to split command strings and ImportDeck parameters on '|'.
		/// </summary>
		private readonly char[] separator = {'|'};

		/// <summary>
		/// Records for the current game, or null while no recording is open.
		/// </summary>
		private List<IDictionary<string, object>> replay;
		/// <summary>
		/// Set by a Validate handler, and cleared when a recording opens or an Invalidate handler
		/// runs.
		/// </summary>
		private bool isReplayValid;
		/// <summary>
		/// Set by OnGameCompleted once a game has been logged. It is one of the three conditions
		/// for logging the replay.
		/// </summary>
		private bool isGameResultSaved;
		/// <summary>
		/// Time of the last UpdateSessionState refresh, used by its five-second throttle.
		/// </summary>
		private long lastRefreshTime;
		/// <summary>
		/// These three support SaveConfig's change detection: the dirty flag, the time of the last
		/// save for the one-second limit, and a copy of the config as last saved or loaded.
		/// </summary>
		private bool isConfigDirty;
		private long lastConfigSaveTime;
		private IDictionary<string, object> lastSavedConfig;

		/// <summary>
		/// Does nothing while the current dispatcher is active. Otherwise it destroys any stale one
		/// and creates a new one that survives scene loads.
		/// </summary>
		public static void Initialize()
		{
			if (messageDispatcher != null && messageDispatcher.activeInHierarchy && messageDispatcher.activeSelf)
			{
				return;
			}

			if (messageDispatcher != null)
			{
				DestroyImmediate(messageDispatcher);
			}

			Logger.Log("Creating MessageDispatcher");
			messageDispatcher = new GameObject("DeckTracker.MessageDispatcher", typeof(MessageDispatcher));
			DontDestroyOnLoad(messageDispatcher);
		}

		private void Start()
		{
			Logger.Log("Starting MessageDispatcher");

			// Every class in this assembly that implements IMessageHandler is built with its
			// parameterless constructor. Dictionary.Add throws if two handlers share a
			// MessageName.
			var messageHandlerTypes = Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsClass && typeof(IMessageHandler).IsAssignableFrom(type));
			foreach (var messageHandlerType in messageHandlerTypes)
			{
				var messageHandler = (IMessageHandler) Activator.CreateInstance(messageHandlerType);
				messageHandlers.Add(messageHandler.MessageName, messageHandler);
			}

			SceneManager.activeSceneChanged += OnActiveSceneChanged;
		}

		/// <summary>
		/// A destroyed dispatcher stops handling scene changes; Initialize makes a new one.
		/// </summary>
		private void OnDestroy()
		{
			SceneManager.activeSceneChanged -= OnActiveSceneChanged;
		}

		private void OnApplicationQuit()
		{
			Logger.Log(MessageType.Quit, null);
			Thread.Sleep(100);
			SocketStreamServer.Stop();
		}

		/// <summary>
		/// Null messages are dropped. A Command also calls Hook.InitializeComponents at once on the
		/// caller's thread, while the command itself is handled later in Update.
		/// </summary>
		public static void OnMessage(object message, MessageType type)
		{
			if (message == null)
			{
				return;
			}


			lock (MessageQueue)
			{
				MessageQueue.Enqueue(new ReplayRecord()
				{
					Timestamp = DateTime.UtcNow.ToUnixTimeMilliseconds(),
					Type = type,
					Message = message
				});
			}

			if (type == MessageType.Command)
			{
				Hook.InitializeComponents();
			}
		}

		/// <summary>
		/// A queued message with its arrival time in Unix milliseconds. That timestamp is reused in
		/// logs and replay entries.
		/// </summary>
		class ReplayRecord
		{
			public long Timestamp;
			public MessageType Type;
			public object Message;
		}

		/// <summary>
		/// Handles at most one record per frame, so a burst of messages is spread over several
		/// frames.
		/// </summary>
		private void Update()
		{
			bool isMessageQueueEmpty;
			lock (MessageQueue)
			{
				isMessageQueueEmpty = MessageQueue.IsEmpty();
			}

			if (isMessageQueueEmpty)
			{
				return;
			}

			ReplayRecord replayRecord;
			// The empty check and Dequeue take the lock separately. Update is the only code here
			// that dequeues, so the queue cannot empty between them.
			lock (MessageQueue)
			{
				replayRecord = MessageQueue.Dequeue();
			}

			var type = replayRecord.Type;
			var message = replayRecord.Message;
			if (message == null)
			{
				return;
			}

			try
			{
				if (type == MessageType.Command)
				{
					// A command string is id|CommandType|parameter. The limit of 3 keeps any '|'
					// inside the parameter, so "7|ImportDeck|Aggro|a,b" gives id 7 and parameter
					// "Aggro|a,b". Commands are not logged or recorded here.
					var split = ((string) message).Split(separator, 3);
					OnClientCommand(int.Parse(split[0]), (CommandType) Enum.Parse(typeof(CommandType), split[1]), split.Length == 3 ? split[2] : null);
					return;
				}

				// Non-string messages are serialized for logging. One that serializes to null or
				// {} is logged as its type name with an empty value.
				string json = message as string ?? Json.ToJson(message);
				if (json == null || json == "{}")
				{
					json = $"{{\"name\":\"{replayRecord.Message.GetType().Name}\",\"value\":{{}}}}";
				}

				Logger.Log(replayRecord.Timestamp, type, json);
				// In and Out messages are parsed back from JSON so handlers receive dictionaries.
				// Other types keep the original object.
				if (type == MessageType.In || type == MessageType.Out)
				{
					message = SimpleJson.SimpleJson.DeserializeObject(json);
				}

				string messageName = null;
				// A message with name and value is unwrapped, so the handler receives the value,
				// not the envelope.
				if (message is IDictionary<string, object> messageDictionary)
				{
					if (messageDictionary.ContainsKey("name"))
					{
						messageName = (string) messageDictionary["name"];
					}

					if (messageDictionary.ContainsKey("value"))
					{
						message = messageDictionary["value"];
					}
				}

				// A message without a name is logged as an error and is neither recorded nor
				// handled.
				if (messageName == null)
				{
					Logger.LogError($"Unsupported message {message.GetType()}: {json}");
					return;
				}

				messageHandlers.TryGetValue(messageName, out var messageHandler);
				// A recording opens only when none is open, so further Start messages within the
				// same game keep the first recording.
				if (messageHandler != null && messageHandler.ReplayBehavior == ReplayBehavior.Start && replay == null)
				{
					replay = new List<IDictionary<string, object>>();
					isReplayValid = false;
					isGameResultSaved = false;

					// The profile is requested only when both the session and account providers
					// are initialized. Eternal also requests league info and looks the profile up
					// by username. Other games look it up by State.AccountId.
					if (Finder.TryFind<SessionProvider>(out var sessionProvider) && sessionProvider.Initialized &&
					    Finder.TryFind<AccountProvider>(out var accountProvider) && accountProvider.Initialized)
					{
						if (State.GameType == GameType.Eternal)
						{
							sessionProvider.WriteSimpleMessage("PhoenixRequestLeagueInfo");
							sessionProvider.Write(new Dictionary<string, object>
							{
								{"name", "PhoenixGetProfile"},
								{
									"value", new Dictionary<string, object>
									{
										{"name", accountProvider.Account.Username}
									}
								}
							});
						}
						else
						{
							sessionProvider.Write(new Dictionary<string, object>
							{
								{"name", "GetProfile"},
								{
									"value", new Dictionary<string, object>
									{
										{"id", State.AccountId}
									}
								}
							});
						}
					}
				}

				if (messageHandler != null && messageHandler.ReplayBehavior == ReplayBehavior.Validate)
				{
					isReplayValid = true;
				}

				if (messageHandler != null && messageHandler.ReplayBehavior == ReplayBehavior.Invalidate)
				{
					isReplayValid = false;
				}

				// Debug, Command, Config, Replay and Decks records are never added to the replay.
				if (type != MessageType.Debug && type != MessageType.Command && type != MessageType.Config && type != MessageType.Replay && type != MessageType.Decks)
				{
					replay?.Add(new Dictionary<string, object>()
					{
						{"timestamp", replayRecord.Timestamp},
						{"type", type},
						{"message", json}
					});
				}

				// Read before the handler runs: completing a game resets it.
				var isReconnecting = State.IsReconnecting;
				var result = messageHandler?.Handle(message);

				// Only a CompletedGameResults result has an effect. Other results, including null,
				// are ignored.
				switch (result)
				{
					case CompletedGameResults completedGameResults:
						OnGameCompleted(completedGameResults.GameId, completedGameResults.GameType, completedGameResults.Result);
						break;
				}

				// This check runs after the handler, so a game completed by this same message has
				// already set isGameResultSaved.
				if (messageHandler != null && messageHandler.ReplayBehavior == ReplayBehavior.Stop ||
				    messageHandler != null && messageHandler.ReplayBehavior == ReplayBehavior.Invalidate)
				{
					if (replay != null)
					{
						if (isReplayValid && isGameResultSaved && !isReconnecting)
						{
							Logger.Log(replayRecord.Timestamp, MessageType.Replay, replay);
						}

						replay = null;
					}
				}
			}
			catch (Exception exception)
			{
				// Any exception drops the open recording, so a partly processed game is never
				// logged as a replay.
				Logger.LogError($"Unprocessable message: {Json.ToJson(message)}\n{exception}");
				replay = null;
			}

			// Runs after each handled or failed record. The early returns above (empty queue, null
			// message, commands, unnamed messages) skip it.
			UpdateSessionState();
		}

		/// <summary>
		/// Replies are logged under the command id. Collection is the exception: its reply comes
		/// later from CollectionCountFoundMessageHandler.
		/// </summary>
		private void OnClientCommand(int id, CommandType command, string parameter)
		{
			switch (command)
			{
				case CommandType.Ping:
					Logger.Log(MessageType.Command, id, "Pong");
					// Each Ping is also the point where pending config changes get saved.
					SaveConfig();
					break;

				case CommandType.Config:
					LoadConfig(parameter);
					Logger.Log(MessageType.Command, id, "Done");
					break;

				case CommandType.Send:
					var sessionProvider = SessionProvider.Find();
					sessionProvider.WriteSimpleMessage(parameter);
					Logger.Log(MessageType.Command, id, "Done");
					break;

				case CommandType.Archetypes:
					var archetypeMap = State.GetArchetypes();
					// A missing archetype map is answered with null.
					if (archetypeMap == null)
					{
						Logger.Log(MessageType.Command, id, null);
						break;
					}

					// Each archetype maps to its non-null attributes keyed by attribute name.
					// Localizable text is replaced by its localized string.
					var response = new Dictionary<string, Dictionary<int, object>>();
					foreach (var archetypeMapEntry in archetypeMap)
					{
						var attributeMap = new Dictionary<int, object>();
						foreach (var attribute in archetypeMapEntry.Value)
						{
							if (attribute.Value == null)
							{
								continue;
							}

							attributeMap[attribute.Name] = (attribute.Value as dwd.core.localization.LocalizableText)?.Localize() ?? attribute.Value;
						}

						response[archetypeMapEntry.Key] = attributeMap;
					}

					Logger.Log(MessageType.Command, id, response);
					break;

				case CommandType.DeckStats:
					var data = JSON.Deserialize<Dictionary<string, string>>(parameter);
					// TryGetValue sets the field to null for an absent key, so a missing key
					// clears any earlier value.
					data.TryGetValue("totalWinRate", out State.TotalWinRate);
					data.TryGetValue("againstClass", out State.AgainstClass);
					data.TryGetValue("againstWinRate", out State.AgainstWinRate);
					Logger.Log(MessageType.Command, id, "Done");
					break;

				case CommandType.Collection:
					// The id is kept for the later CollectionCountFound reply. A second Collection
					// command sent before that reply overwrites it.
					State.CollectionCommandId = id;
					sessionProvider = SessionProvider.Find();
					sessionProvider.WriteSimpleMessage("GetCollectionCount");
					break;

				case CommandType.ImportDeck:
					ImportDeck(parameter);
					Logger.Log(MessageType.Command, id, "Done");
					break;
			}
		}

		private void OnActiveSceneChanged(Scene previousScene, Scene scene)
		{
			Logger.Log(MessageType.Scene, scene.name);
			State.ActiveScene = scene.name;

			// Leaving both playmat scenes resets the game. The refresh below is forced past the
			// five-second throttle.
			if (State.ActiveScene != "Playmat" &&
			    State.ActiveScene != "Playmat_Hydra")
			{
				State.ResetGame();
			}

			UpdateSessionState(true);
		}
		private void UpdateSessionState(bool now = false)
		{
			var unixtimeMs = DateTime.UtcNow.ToUnixTimeMilliseconds();
			// Unless now is true, a call within five seconds of the last refresh returns at once:
			// one 3000 ms after it is skipped, one 5000 ms after it runs.
			if (!now && unixtimeMs - lastRefreshTime < 5 * 1000)
			{
				return;
			}

			lastRefreshTime = unixtimeMs;

			State.InitializeCardsList();

			if (Finder.TryFind<SessionProvider>(out var sessionProvider) && sessionProvider.Initialized)
			{
				if (State.ServerVersion == null)
				{
					State.ServerVersion = sessionProvider.Session.Version;
				}

				// The deck list is requested only once cards are known, and again on every refresh
				// while no decks are held.
				if (State.IsCardsListInitialized && State.Decks.Count == 0)
				{
					sessionProvider.WriteSimpleMessage("GetDeckList");
				}
			}

			if (State.AccountId == null && Finder.TryFind<AccountProvider>(out var accountProvider) && accountProvider.Initialized)
			{
				// The account ID is found by reflection as the first public instance field whose
				// type name contains AccountID.
				var accountIdField = accountProvider.Account.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(field => field.FieldType.FullName.Contains("AccountID"));
				State.AccountId = accountIdField?.GetValue(accountProvider.Account).ToString();
			}
		}

		private void OnGameCompleted(string gameId, string gameType, string result)
		{
			// The game is logged and added to the replay only when the card list is initialized.
			// The game state is reset in either case.
			if (State.IsCardsListInitialized)
			{
				var game = new Dictionary<string, object>
				{
					{"id", gameId},
					{"type", gameType},
					{"result", result},
					{"lossReason", State.LossReason},
					{"player", State.Player.ToDictionary()},
					{"opponent", State.Opponent.ToDictionary()},
					{"startTime", State.CurrentGameStartTimestamp},
					{"endTime", DateTime.UtcNow.ToUnixTimeMilliseconds()},
					{"version", State.GameVersion},
					{"serverVersion", State.ServerVersion}
				};

				if (State.GameMode != null)
				{
					game["mode"] = State.GameMode;
				}

				Logger.Log(MessageType.Game, game);

				var json = Json.ToJson(game);
				replay?.Add(new Dictionary<string, object>()
				{
					{ "timestamp", DateTime.UtcNow.ToUnixTimeMilliseconds() },
					{ "type", MessageType.Game },
					{ "message", json }
				});

				isGameResultSaved = true;
			}

			State.ResetGame();
		}

		private void LoadConfig(string config)
		{
			// Keys are merged into State.Config rather than replacing it. The snapshot taken
			// afterwards makes SaveConfig see no change until the config is edited.
			var c = JSON.Deserialize<Dictionary<string, object>>(config);
			foreach (var entry in c)
			{
				State.Config[entry.Key] = entry.Value;
			}

			State.NewConfigLoaded = State.IsConfigLoaded = true;
			lastSavedConfig = State.Config.Clone();
			isConfigDirty = false;
		}

		/// <summary>
		/// Runs on each Ping and only after a config has been loaded. A key count that differs from
		/// the snapshot marks the config dirty. Otherwise each key's old and new values are
		/// compared with Equals.
		/// </summary>
		private void SaveConfig()
		{
			if (!State.IsConfigLoaded)
			{
				return;
			}

			if (!isConfigDirty)
			{
				if (lastSavedConfig != null && State.Config.Count == lastSavedConfig.Count)
				{
					foreach (var key in lastSavedConfig.Keys)
					{
						var lastSavedEntry = lastSavedConfig[key];
						var currentEntry = State.Config[key];
						if(lastSavedEntry != null || currentEntry != null)	//both values null = no change
						{
							if (lastSavedEntry == null || currentEntry == null || !lastSavedEntry.Equals(currentEntry))
							{
								isConfigDirty = true;
								break;
							}
						}
					}					
				}
				else
				{
					isConfigDirty = true;
				}
			}

			var currentUnixTimeMs = DateTime.UtcNow.ToUnixTimeMilliseconds();
			// A dirty config within one second of the previous save stays dirty and is saved on a
			// later Ping.
			if (!isConfigDirty || currentUnixTimeMs - lastConfigSaveTime < 1000)
			{
				return;
			}

			lastSavedConfig = State.Config.Clone();
			lastConfigSaveTime = currentUnixTimeMs; // Rate limit config saves to once a second, to account for field updates after import (archetype)
			isConfigDirty = false;
			Logger.Log(MessageType.Config, lastSavedConfig);
		}

		/// <summary>
		/// The parameter is name|card,card,... or just the card list, which gets the name Imported
		/// Deck. For example, "Aggro|a,b" saves a deck named Aggro with cards a and b. The avatar
		/// is picked at random from State.Avatars.
		/// </summary>
		private void ImportDeck(string parameter)
		{
			var split = parameter.Split(separator, 2);
			var deckName = split.Length == 2 ? split[0] : "Imported Deck";
			var cards = split[split.Length - 1].Split(',').ToList();
			var avatar = State.Avatars[new System.Random().Next(State.Avatars.Count)];
			var sessionProvider = SessionProvider.Find();
			sessionProvider.Write(new Dictionary<string, object>
			{
				{"name", "SaveDeck"},
				{
					"value", new Dictionary<string, object>
					{
						{
							"deck", new Dictionary<string, object>
							{
								{ "deckID", Guid.Empty },
								{ "deckName", deckName },
								{
									"piles", new Dictionary<string, object>
									{
										{"GeneralPile", cards},
										{"AvatarPile", new List<string>{ avatar }}
									}
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// A handler returns this to report a finished game. Update passes its fields to
		/// OnGameCompleted.
		/// </summary>
		public struct CompletedGameResults
		{
			public string GameId;
			public string GameType;
			public string Result;
		}
	}
}
