// Stand-in for the game's dwd.core card data (assembly sausage-core): archetypes and their
// attributes, which the host fills.
using System;
using System.Collections;
using System.Collections.Generic;

namespace dwd.core.attributes
{
    public interface IAttribute
    {
        int Name { get; }
        object Value { get; }
        Type ValueType { get; }
        object ModValue { get; }
        object OriginalValue { get; }
    }

    public interface IHasAttributes : IEnumerable<IAttribute>
    {
        /// <summary>
        /// The attribute with that name, or null.
        /// </summary>
        IAttribute GetAttribute(int name);
    }

    public class AttributeValue : IAttribute
    {
        public AttributeValue(int name, object value)
        {
            Name = name;
            Value = value;
        }

        public int Name { get; }
        public object Value { get; }
        public Type ValueType => Value?.GetType();
        public object ModValue { get; set; }
        public object OriginalValue { get; set; }
    }

    public class AttributeList : IHasAttributes
    {
        private readonly List<IAttribute> attributes = new List<IAttribute>();

        public void Add(IAttribute attribute)
        {
            attributes.Add(attribute);
        }

        public IAttribute GetAttribute(int name)
        {
            return attributes.Find(attribute => attribute.Name == name);
        }

        public IEnumerator<IAttribute> GetEnumerator()
        {
            return attributes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace dwd.core.archetypes
{
    using dwd.core.attributes;

    public class Archetypes
    {
        private static readonly Archetypes Instance = new Archetypes();

        public static Archetypes Find()
        {
            return Instance;
        }

        public bool Initialized { get; set; }

        /// <summary>
        /// Archetype id to its attributes.
        /// </summary>
        public Dictionary<string, IHasAttributes> All { get; } = new Dictionary<string, IHasAttributes>();
    }
}
