/*
 * Unwraps sequence messages that carry a named inner message and keeps State's entity tree and
 * player records in step with the game. A serialized game state sets both players and rebuilds the
 * entity tree recursively through AddEntity. Later entity messages add, rename, reparent or detach
 * single entities by Id in State.Entities and mark the board dirty. Game-end messages only record
 * the loss reason. Entity additions rely on State.Player and State.Opponent from an earlier
 * snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJson;

namespace DeckTracker.Messages.DireWolfDigital {
  public class SequenceMessageHandler : IMessageHandler {
    public string MessageName {
      get { return "SequenceMessage"; }
    }

    public ReplayBehavior ReplayBehavior {
      get { return ReplayBehavior.Validate; }
    }

    public object Handle(object baseMessage) {
      var message = baseMessage.GetJsonField<IDictionary<string, object>>("msg");
      string messageName = null;
      if (message.ContainsKey("name")) {
        messageName = (string)message["name"];
      }

      // When value is present it holds the real payload, so the helpers receive it instead of the
      // wrapper.
      if (message.ContainsKey("value")) {
        message = message.GetJsonField<IDictionary<string, object>>("value");
      }

      // A nameless message cannot be dispatched, so it is logged together with the whole original
      // message and dropped.
      if (messageName == null) {
        Logger.LogError(string.Format("Unsupported message: {0}", baseMessage));
        return null;
      }

      // Unknown names fall through silently. Each entity case sets IsBoardStateDirty even when its
      // helper returned early; the game-end cases leave the flag as it was.
      switch (messageName) {
        case "SerializedGameState":
        case "PhoenixSerializedGameState":
          SerializedGameState(message);
          State.IsBoardStateDirty = true;
          break;
        case "EntityIntroduced":
          EntityIntroduced(message);
          State.IsBoardStateDirty = true;
          break;
        case "EntityAdded":
          EntityAdded(message);
          State.IsBoardStateDirty = true;
          break;
        case "EntityMoved":
          EntityMoved(message);
          State.IsBoardStateDirty = true;
          break;
        case "EntityDestroyed":
          EntityDestroyed(message);
          State.IsBoardStateDirty = true;
          break;
        case "GameEnded":
        case "MatchGameEnded":
          GameEnded(message);
          break;
      }

      return null;
    }

    /// <summary>
    /// Needs exactly two accounts: the one equal to AccountId becomes Player. For accounts [A, B]
    /// and AccountId B, playerIndex is 1, so Player gets B and Opponent gets A; any other Id gives
    /// index 0. Any other count logs, resets the game and skips the entities. Missing PlayerState
    /// objects are created first, and the root entity is then added with no parent.
    /// </summary>
    static void SerializedGameState(IDictionary<string, object> message) {
      var playerAccounts = message.GetJsonField<JsonArray>("playerAccounts");
      if (playerAccounts.Count == 2) {
        if (State.Player == null) {
          State.Player = new PlayerState();
        }

        if (State.Opponent == null) {
          State.Opponent = new PlayerState();
        }

        var playerIndex = State.AccountId == (string)playerAccounts[1] ? 1 : 0;
        State.Player.Id = (string)playerAccounts[playerIndex];
        State.Opponent.Id = (string)playerAccounts[1 - playerIndex];
      } else {
        Logger.Log(string.Format("Invalid number of player accounts: {0}", playerAccounts.Count));

        State.ResetGame();
        return;
      }

      var entities = message.GetJsonField<IDictionary<string, object>>("entities");
      AddEntity(entities, null);
    }

    /// <summary>
    /// Matches the entity's owning player Id against Player and then Opponent; an entity owned by
    /// neither yields null.
    /// </summary>
    static PlayerState PlayerFromEntity(EntityComponent entityComponent) {
      if (entityComponent.OwningPlayerId == State.Player.Id) {
        return State.Player;
      }

      if (entityComponent.OwningPlayerId == State.Opponent.Id) {
        return State.Opponent;
      }

      return null;
    }

    /// <summary>
    /// Builds one EntityComponent, links it under parent and recurses into its children, rebuilding
    /// the subtree depth-first. Name is the localized value of attribute 10140 and ArchetypeId the
    /// value of attribute 10000; each stays null when its attribute is absent. Player attributes
    /// are applied only for entities of a known player at the top two levels, and a deck entity's
    /// children are appended to that player's OriginalDeckEntities.
    /// </summary>
    static void AddEntity(IDictionary<string, object> message, EntityComponent parent) {
      JsonArray attributes = message.GetJsonField<JsonArray>("attributes");
      var entityComponent = new EntityComponent {
        Id = message.GetJsonField<string>("entityID"),
        OwningPlayerId = message.GetJsonField<string>("owningPlayerID"),
        Name =
          attributes?.FirstOrDefault(a =>
                   a.GetJsonField<long>("name") == 10140L)
                 ?.GetJsonField<object>("value")
                 ?.Localize(),
        ArchetypeId =
          attributes?.FirstOrDefault(a =>
                   a.GetJsonField<long>("name") == 10000L)
                 ?.GetJsonField<string>("value"),
        Parent = parent
      };

      // A repeated Id first detaches the old component from its parent, so the tree never holds
      // two components for one Id; the new component then replaces it in State.Entities.
      if (State.Entities.ContainsKey(entityComponent.Id)) {
        State.Entities[entityComponent.Id].Parent?.Children.Remove(State.Entities[entityComponent.Id]);
      }

      if (parent != null) {
        parent.Children.Add(entityComponent);
      }

      State.Entities[entityComponent.Id] = entityComponent;

      // Children are added before the player checks below, so a deck entity's Children list is
      // already filled when it is copied.
      var messageChildren = message.GetJsonField<JsonArray>("children");
      if (messageChildren != null) {
        foreach (IDictionary<string, object> child in messageChildren) {
          AddEntity(child, entityComponent);
        }
      }

      PlayerState player = PlayerFromEntity(entityComponent);
      if (player == null) {
        return;
      }

      // True for the root, which has no parent, and for the root's direct children.
      if (parent?.Parent == null) {
        SetPlayerAttributes(message, player);
      }

      // Entries are appended to whatever OriginalDeckEntities already holds.
      if (entityComponent.Name == "deck") {
        foreach (EntityComponent child in entityComponent.Children) {
          player.OriginalDeckEntities.Add(child);
        }
      }
    }

    /// <summary>
    /// Creates an IncrementalDeck when the player has none yet. The name comes from attribute
    /// 10140, and when attribute 10361 exists its value is added after a plus: name P with value X
    /// becomes P+X. The rank is read only for the local account under one GameType value.
    /// </summary>
    static void SetPlayerAttributes(object message, PlayerState player) {
      if (player.Deck == null) {
        Logger.Log("Player deck was not set, creating IncrementalDeck");
        player.Deck = new IncrementalDeck();
      }

      var attributes = message.GetJsonField<JsonArray>("attributes");
      player.Name =
        attributes
          ?.FirstOrDefault(a => a.GetJsonField<long>("name") == 10140L)
          ?.GetJsonField<object>("value")
          ?.Localize();

      var leagueArchetype =
        attributes
          ?.FirstOrDefault(a => a.GetJsonField<long>("name") == 10361L)
          ?.GetJsonField<string>("value");
      if (leagueArchetype != null) {
        player.Name = string.Format("{0}+{1}", player.Name, leagueArchetype);
      }

      if (State.GameType == GameType.Eternal && player.Id == State.AccountId) {
        SetPlayerRank(attributes);
      }
    }

    /// <summary>
    /// Versus reads tier attribute 400645 and the Constructed league score; Draft reads 400646 and
    /// the Draft score; other modes find nothing. PlayerRank changes only when a tier exists, is
    /// not Master, and the score is positive, so a Master tier or a score of 0 keeps the previous
    /// rank.
    /// </summary>
    static void SetPlayerRank(JsonArray attributes) {
      string tier = null;
      long? rank = null;
      switch (State.GameMode) {
        case "Versus":
          tier = attributes
            ?.FirstOrDefault(a =>
              a.GetJsonField<long>("name") == 400645L)
            ?.GetJsonField<string>("value");

          if (State.LeagueRanks.ContainsKey("Constructed")) {
            rank = State.LeagueRanks["Constructed"];
          }

          break;
        case "Draft":
          tier = attributes
            ?.FirstOrDefault(a =>
              a.GetJsonField<long>("name") == 400646L)
            ?.GetJsonField<string>("value");

          if (State.LeagueRanks.ContainsKey("Draft")) {
            rank = State.LeagueRanks["Draft"];
          }

          break;
      }

      if (tier != null && tier != "Master" && rank != null && rank > 0) {
        State.PlayerRank = rank;
      }
    }

    /// <summary>
    /// Looks up the card Id from attribute 10000 of attributeMap in State.Cards and gives the
    /// entity that card's name and BaseArchetypeId, falling back to the card Id. A null entity, a
    /// missing card attribute or an unknown card changes nothing.
    /// </summary>
    static void EntityIntroduced(IDictionary<string, object> message) {
      var entityId = message.GetJsonField<string>("entityID");
      EntityComponent entity = State.Entities[entityId];
      var attributes = message.GetJsonField<JsonArray>("attributeMap").ToList();
      var cardId =
        attributes.FirstOrDefault(a => a.GetJsonField<long>("name") == 10000L)
          ?.GetJsonField<string>("value");
      if (entity == null || cardId == null) {
        return;
      }

      if (!State.Cards.ContainsKey(cardId)) {
        return;
      }

      Card card = State.Cards[cardId];
      entity.Name = card.Name;
      cardId = card.BaseArchetypeId ?? cardId;
      entity.ArchetypeId = cardId;
    }

    /// <summary>
    /// Adds one entity subtree under the known parent given by parentEntityID, reusing AddEntity's
    /// linking and player bookkeeping.
    /// </summary>
    static void EntityAdded(IDictionary<string, object> message) {
      var parentEntityId = message.GetJsonField<string>("parentEntityID");
      AddEntity(message, State.Entities[parentEntityId]);
    }

    /// <summary>
    /// Detaches the entity from its parent but leaves it in State.Entities, so later messages
    /// naming its Id still find it.
    /// </summary>
    static void EntityDestroyed(IDictionary<string, object> message) {
      var entityId = message.GetJsonField<string>("entityID");
      EntityComponent entity = State.Entities[entityId];
      if (entity == null) {
        return;
      }

      entity.Parent?.Children.Remove(entity);
      entity.Parent = null;
    }

    /// <summary>
    /// Moves an entity to a new parent, out of the old parent's children into the destination's.
    /// </summary>
    static void EntityMoved(IDictionary<string, object> message) {
      var entityId = message.GetJsonField<string>("entityID");
      EntityComponent sourceEntity = State.Entities[entityId];
      var destinationId = message.GetJsonField<string>("destinationID");
      EntityComponent destinationEntity = State.Entities[destinationId];
      // A move that names an unknown source or destination is ignored rather than half applied.
      if (sourceEntity == null || destinationEntity == null) {
        return;
      }

      // Removing from the old parent first keeps the entity in only one parent's children.
      sourceEntity.Parent?.Children.Remove(sourceEntity);
      sourceEntity.Parent = destinationEntity;
      destinationEntity.Children.Add(sourceEntity);
    }

    /// <summary>
    /// Stores the first value of loserMap as text in State.LossReason, or null when the map is
    /// empty; any other entries are ignored.
    /// </summary>
    static void GameEnded(IDictionary<string, object> message) {
      State.LossReason = message.GetJsonField<IDictionary<string, object>>("loserMap").Values
        .FirstOrDefault()?
        .ToString();
    }
  }
}
