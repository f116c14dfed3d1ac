// Stand-in for the metadata data store (Nokia.MPlatform.MDataStore): an in-memory store of items
// and links with the queries, flags, tools and schema extension that the converter calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

using Nokia.MPlatform.MItems;

namespace Nokia.MPlatform.MDataStore
{
    [Flags]
    public enum EMDataStoreAddFlags
    {
        /// <summary>
        /// An item whose GUID is already stored is skipped instead of refusing the whole add.
        /// </summary>
        MDS_ADD_IGNOREDUPLICATES = 1
    }

    [Flags]
    public enum EMDataStoreUpdateFlags
    {
        DataStoreUpdateNoNumbering = 1
    }

    public enum EMAlbumType
    {
        EMFreeUserAlbum = 0,
        EMLastImagesAlbum = 1
    }

    public interface IMDataStore
    {
        /// <summary>
        /// The items of a schema type ("Item", "Item*" or "Item.GUID" for every item) that pass the
        /// filter, in the order they were added; the sort argument is not used.
        /// </summary>
        IMEnum Get(string schema, string filter, object sort);
        /// <summary>
        /// Adds one item or every item of an enumeration and returns what was added.
        /// </summary>
        object Add(object items, EMDataStoreAddFlags flags);
        void Update(IMItem item, EMDataStoreUpdateFlags flags);
        object Tools { get; }
        object Config { get; }
    }

    public interface IMDataStoreTools
    {
        string QueryStringEscape(string value);
        /// <summary>
        /// Returns once no events are pending, or after the timeout in milliseconds.
        /// </summary>
        void FlushEvents(int timeout);
    }

    public interface IMDataStoreConfig
    {
        /// <summary>
        /// Adds the item types that the schema document declares.
        /// </summary>
        void ExtendSchema(string schema);
    }

    /// <summary>
    /// The store keeps copies: what Get hands out changes the store only through Update.
    /// </summary>
    public class MDataStoreClass : IMDataStore, IMDataStoreTools, IMDataStoreConfig
    {
        /// <summary>
        /// The namespace of the properties of the base type Item, which filters name.
        /// </summary>
        private const string MDE_NS = "http://sw.nokia.com/MdE";
        private const string LINK = "Link";

        private static readonly Regex s_filter = new Regex("^\\s*\\w+\\.(\\w+)\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*$");

        private readonly List<MItemClass> _items = new List<MItemClass>();
        private readonly HashSet<string> _guids = new HashSet<string>();
        private readonly HashSet<string> _types = new HashSet<string> {
            "Item", LINK, "Image", "Audio", "Video", "Message", "Tag", "Album",
            "LocationContext", "CalendarContext", "ContactContext" };

        public object Tools { get { return this; } }
        public object Config { get { return this; } }

        public IMEnum Get(string schema, string filter, object sort)
        {
            string property = null, value = null;
            if (!String.IsNullOrEmpty(filter))
            {
                Match match = s_filter.Match(filter);
                if (!match.Success)
                    throw new ArgumentException("Unsupported filter: " + filter, "filter");
                property = match.Groups[1].Value;
                value = Regex.Replace(match.Groups[2].Value, "\\\\(.)", "$1");
            }

            bool anyItem = schema == "Item" || schema == "Item*" || schema == "Item.GUID";
            IMEnum result = new MEnumClass();
            foreach (MItemClass item in _items)
            {
                if (anyItem ? item.SchemaType == LINK : item.SchemaType != schema)
                    continue;
                if (property != null)
                {
                    object found = property == "GUID" ? item.GUID : item.Properties[property, MDE_NS];
                    if (Convert.ToString(found, CultureInfo.InvariantCulture) != value)
                        continue;
                }
                result.Add(item.Copy());
            }
            return result;
        }

        /// <summary>
        /// Refuses the whole add, storing nothing, when an item's schema type is unknown or its
        /// GUID is already stored (unless MDS_ADD_IGNOREDUPLICATES is given).
        /// </summary>
        public object Add(object items, EMDataStoreAddFlags flags)
        {
            IMEnum given = items as IMEnum;
            if (given == null)
            {
                given = new MEnumClass();
                given.Add(items);
            }

            HashSet<string> guids = new HashSet<string>();
            IMEnum added = new MEnumClass();
            foreach (IMItem item in given)
            {
                if (!_types.Contains(item.SchemaType ?? ""))
                    throw new ArgumentException("Unknown schema type: " + item.SchemaType, "items");
                if (item.GUID != null && (_guids.Contains(item.GUID) || !guids.Add(item.GUID)))
                {
                    if ((flags & EMDataStoreAddFlags.MDS_ADD_IGNOREDUPLICATES) == 0)
                        throw new ArgumentException("Item already stored: " + item.GUID, "items");
                    continue;
                }
                added.Add(item);
            }

            foreach (MItemClass item in added)
                _items.Add(item.Copy());
            _guids.UnionWith(guids);
            return added;
        }

        public void Update(IMItem item, EMDataStoreUpdateFlags flags)
        {
            int index = _items.FindIndex(stored => stored.GUID != null && stored.GUID == item.GUID);
            if (index < 0)
                throw new ArgumentException("Item not stored: " + item.GUID, "item");
            _items[index] = ((MItemClass)item).Copy();
        }

        /// <summary>
        /// Backslashes and double quotes are escaped with a backslash.
        /// </summary>
        public string QueryStringEscape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        public void FlushEvents(int timeout)
        {
            // This store raises no events, so none is ever pending.
        }

        /// <summary>
        /// The schema is an XML document whose ItemType elements name the new types.
        /// </summary>
        public void ExtendSchema(string schema)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schema);
            foreach (XmlElement type in doc.GetElementsByTagName("ItemType"))
                _types.Add(type.GetAttribute("Name"));
        }
    }
}
