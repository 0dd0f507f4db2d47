/*
 * Tracks one player's id, name and deck, plus the entities that started in their deck. It
 * recomputes the deck's card counts from the current entities in State.
 */
namespace DeckTracker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PlayerState
    {
        public string Id;
        public string Name;
        public readonly HashSet<EntityComponent> OriginalDeckEntities = new HashSet<EntityComponent>();
        public Deck Deck;

        public void UpdateDeckFromBoardState()
        {
            if (Deck == null)
            {
                return;
            }

            // A prepopulated deck scans every entity owned by this player, while other decks use
            // only the recorded starting entities. In both cases, entities whose original
            // archetype isn't in State.Cards are dropped.
            var playerEntities = (Deck is PrepopulatedDeck 
                ? State.Entities.Values.Where(entity => entity.OwningPlayerId == Id) 
                : OriginalDeckEntities)
                .Where(entity => State.Cards.ContainsKey(entity.OriginalArchetypeId));

            if (Deck is PrepopulatedDeck)
            {
                // Counts restart from the original list on each call, so repeated updates don't
                // pile up. For example, with 2 copies of a card, a starting entity now in hand
                // gives 1, and a new entity placed into the deck adds 1 back.
                Deck.Cards = Deck.OriginalCards.Clone();
                foreach (var entity in playerEntities)
                {
                    if (entity.Parent?.Name != "deck" && OriginalDeckEntities.Contains(entity) && Deck.Cards[entity.OriginalArchetypeId] > 0)
                    {
                        Deck.Cards[entity.OriginalArchetypeId]--;
                    }

                    if (entity.Parent?.Name == "deck" && !OriginalDeckEntities.Contains(entity))
                    {
                        Deck.Cards[entity.OriginalArchetypeId]++;
                    }
                }
            }
            else if (Deck is IncrementalDeck)
            {
                var cards = playerEntities.Select(entity => entity.OriginalArchetypeId);
                Deck.SetCards(cards);
            }
        }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                { "id", Id },
                { "name", Name },
                { "deck", Deck.ToDictionary() }
            };
        }
    }
}
