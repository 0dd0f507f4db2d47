// Stand-in for the game's dwd.core library (assembly sausage-core): the service lookup through
// which the component finds the game's providers. The host registers them.
using System;
using System.Collections.Generic;

namespace dwd.core
{
    public static class Finder
    {
        private static readonly Dictionary<Type, object> Registered = new Dictionary<Type, object>();

        /// <summary>
        /// Makes an object findable under its own type.
        /// </summary>
        public static void Register(object instance)
        {
            lock (Registered)
            {
                Registered[instance.GetType()] = instance;
            }
        }

        public static bool TryFind<T>(out T found)
        {
            lock (Registered)
            {
                var isFound = Registered.TryGetValue(typeof(T), out var instance);
                found = isFound ? (T)instance : default;
                return isFound;
            }
        }
    }
}
