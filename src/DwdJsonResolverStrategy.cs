namespace DeckTracker
{
    using System.Linq;
    using System.Reflection;

    using JsonFx.Json;
    using JsonFx.Serialization.Resolvers;

    /// <summary>
    /// Names a member by its JsonName attribute where it has one, as GetJsonField reads it, else by
    /// its own name.
    /// </summary>
    public class DwdJsonResolverStrategy : IResolverStrategy
    {
        public string GetName(MemberInfo member)
        {
            return member.GetCustomAttributes(typeof(JsonNameAttribute), true).Cast<JsonNameAttribute>().FirstOrDefault()?.Name ?? member.Name;
        }
    }
}
