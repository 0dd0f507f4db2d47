/*
 * Adds a Clone that copies the entries into a new instance, so setting or removing keys in one
 * leaves the other as it was.
 */
namespace DeckTracker
{
    using System.Collections.Generic;

    /// <summary>
    /// A missing or null key reads as default instead of throwing.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public SafeDictionary()
        {
        }

        private SafeDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        /// <summary>
        /// These members hide the base members rather than override them, so through a Dictionary
        /// or IDictionary reference a missing key still throws.
        /// </summary>
        public new TValue this[TKey key]
        {
            get { return key != null && TryGetValue(key, out var value) ? value : default; }
            set { base[key] = value; }
        }

        public new bool ContainsKey(TKey key)
        {
            return key != null && base.ContainsKey(key);
        }

        public SafeDictionary<TKey, TValue> Clone()
        {
            return new SafeDictionary<TKey, TValue>(this);
        }
    }
}
