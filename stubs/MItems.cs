// Stand-in for the metadata data store's item library (Nokia.MPlatform.MItems): items with
// namespaced properties, and enumerations of items. Only the members that the converter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Nokia.MPlatform.MItems
{
    /// <summary>
    /// An item of the data store: a GUID, a schema type and its properties.
    /// </summary>
    public interface IMItem
    {
        string GUID { get; set; }
        string SchemaType { get; set; }
        bool Changed { get; set; }
        MProperties Properties { get; }
    }

    /// <summary>
    /// The properties of one item, each known by its name and namespace.
    /// </summary>
    public class MProperties
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly MItemClass _owner;

        internal MProperties(MItemClass owner)
        {
            _owner = owner;
        }

        private static string Key(string name, string ns)
        {
            return ns + "#" + name;
        }

        /// <summary>
        /// A property that is not set reads as null; setting one marks the item changed.
        /// </summary>
        public object this[string name, string ns]
        {
            get
            {
                object value;
                return _values.TryGetValue(Key(name, ns), out value) ? value : null;
            }
            set
            {
                _values[Key(name, ns)] = value;
                _owner.Changed = true;
            }
        }

        public void Add(object value, string name, string ns)
        {
            this[name, ns] = value;
        }

        public void Remove(string name, string ns)
        {
            if (_values.Remove(Key(name, ns)))
                _owner.Changed = true;
        }

        public bool KeyExists(string name, string ns)
        {
            return _values.ContainsKey(Key(name, ns));
        }

        internal void CopyTo(MProperties target)
        {
            foreach (KeyValuePair<string, object> pair in _values)
                target._values[pair.Key] = pair.Value;
        }
    }

    public class MItemClass : IMItem
    {
        private readonly MProperties _properties;

        public MItemClass()
        {
            _properties = new MProperties(this);
        }

        public string GUID { get; set; }
        public string SchemaType { get; set; }
        public bool Changed { get; set; }
        public MProperties Properties { get { return _properties; } }

        /// <summary>
        /// A copy that shares no state with this item, as the store hands out and keeps.
        /// </summary>
        internal MItemClass Copy()
        {
            MItemClass copy = new MItemClass();
            copy.GUID = GUID;
            copy.SchemaType = SchemaType;
            _properties.CopyTo(copy._properties);
            copy.Changed = false;
            return copy;
        }
    }

    /// <summary>
    /// An ordered enumeration of items.
    /// </summary>
    public interface IMEnum : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
        void Add(object item);
        /// <summary>
        /// Inserts the item before the given index; Missing.Value or null appends it.
        /// </summary>
        void Add(object item, object index);
        /// <summary>
        /// Appends every item of the other enumeration; null adds nothing.
        /// </summary>
        void AddAll(MEnum items);
    }

    public interface MEnum : IMEnum
    {
    }

    public class MEnumClass : MEnum
    {
        private readonly List<object> _items = new List<object>();

        public int Count { get { return _items.Count; } }

        public object this[int index] { get { return _items[index]; } }

        public void Add(object item)
        {
            _items.Add(item);
        }

        public void Add(object item, object index)
        {
            if (index == null || index == Missing.Value)
                _items.Add(item);
            else
                _items.Insert(Convert.ToInt32(index), item);
        }

        public void AddAll(MEnum items)
        {
            if (items != null)
                foreach (object item in items)
                    _items.Add(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
