/*
 * Holds one game entity as a node in a parent/child tree, with owner, name and archetype. It also
 * keeps the first archetype it was given.
 */
using System.Collections.Generic;

namespace DeckTracker
{
    public class EntityComponent
    {
        public readonly List<EntityComponent> Children = new List<EntityComponent>();
        public string Id;
        public string OwningPlayerId;

        public string OriginalArchetypeId { get; private set; }
        private string archetypeId;
        public string ArchetypeId
        {
            get => archetypeId;
            set
            {
                // Only the first assignment sets OriginalArchetypeId, so later archetype changes
                // leave it fixed.
                if(OriginalArchetypeId == null)
                {
                    OriginalArchetypeId = value;
                }

                archetypeId = value;
            }
        }

        public string Name;
        public EntityComponent Parent;
    }
}
