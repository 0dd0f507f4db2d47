/*
 * Adds IsEmpty, true when Count is 0, to any non-generic ICollection.
 */
namespace DeckTracker
{
    using System.Collections;

    public static class CollectionUtil
    {
        public static bool IsEmpty(this ICollection collection)
        {
            return collection.Count == 0;
        }
    }
}
