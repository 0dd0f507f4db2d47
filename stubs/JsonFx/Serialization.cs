// Stand-in for the game's JsonFx serialization model: tokens, walker settings, member naming and
// cycle detection, as far as the component's writer uses them.
using System.Collections.Generic;
using System.Reflection;
using JsonFx.Serialization.GraphCycles;
using JsonFx.Serialization.Resolvers;

namespace JsonFx.Serialization
{
    public enum TokenType
    {
        ObjectBegin,
        ObjectEnd,
        ArrayBegin,
        ArrayEnd,
        Property,
        Primitive
    }

    public class Token
    {
        public Token(TokenType type, object value = null)
        {
            Type = type;
            Value = value;
        }

        public TokenType Type { get; }

        /// <summary>
        /// The property name of a Property token, the value of a Primitive token, else a name hint.
        /// </summary>
        public object Value { get; }
    }

    public interface IObjectWalker
    {
        IEnumerable<Token> GetTokens(object value);
    }

    public class DataWriterSettings
    {
        public DataWriterSettings(IResolverStrategy resolverStrategy)
        {
            ResolverStrategy = resolverStrategy;
        }

        public IResolverStrategy ResolverStrategy { get; }
    }
}

namespace JsonFx.Serialization.Resolvers
{
    /// <summary>
    /// Names an object's members in the output.
    /// </summary>
    public interface IResolverStrategy
    {
        string GetName(MemberInfo member);
    }
}

namespace JsonFx.Serialization.GraphCycles
{
    public interface ICycleDetector
    {
        /// <summary>
        /// False when the object is already being written, i.e. it would close a cycle.
        /// </summary>
        bool Add(object item);

        void Remove(object item);
    }

    /// <summary>
    /// Tracks the objects on the path being written, by reference.
    /// </summary>
    public class ReferenceCycleDetector : ICycleDetector
    {
        private readonly List<object> path = new List<object>();

        public bool Add(object item)
        {
            if (path.Exists(entry => ReferenceEquals(entry, item)))
            {
                return false;
            }

            path.Add(item);
            return true;
        }

        public void Remove(object item)
        {
            path.Remove(item);
        }
    }
}
