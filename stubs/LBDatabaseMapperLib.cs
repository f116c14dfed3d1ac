// Stand-in for the old database's mapper library (LBDatabaseMapperLib). The database file at
// ConnectionInfo.DatabasePath is a plain XML document (its format is in README.md); the files of
// the objects lie under ConnectionInfo.DataStorePath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

using LBDomainObjectsLib;

namespace LBDatabaseMapperLib
{
    public enum LBDBPopulateMask
    {
        LBDBPO_ALL = 0xFF
    }

    public interface ILBConnectionInfo
    {
        string DatabasePath { get; set; }
        string DataStorePath { get; set; }
        string ThumbnailDBPath { get; set; }
        string TempPath { get; set; }
        string RegistryKey { get; set; }
    }

    public class LBConnectionInfoClass : ILBConnectionInfo
    {
        public string DatabasePath { get; set; }
        public string DataStorePath { get; set; }
        public string ThumbnailDBPath { get; set; }
        public string TempPath { get; set; }
        public string RegistryKey { get; set; }
    }

    public interface ILBDatabaseMapper
    {
        /// <summary>
        /// Opens the database; throws when its file is missing or unreadable.
        /// </summary>
        void Init(ILBConnectionInfo connInfo, int flags);

        /// <summary>
        /// An ILBObjectEnum of every object of the database, each holding only its identity
        /// (LBObjectGUID) until Populate fills it in. The converter, the only caller, asks for
        /// every object, so the filter arguments are not applied.
        /// </summary>
        object GetLBObjects(int objectKind, DateTime fromTime, DateTime toTime, int fromID, int toID,
            int sortOrder, int maxCount, object mimeTypes, object keywords, bool favouritesOnly,
            object views, bool descending);

        /// <summary>
        /// Fills in the fields, keywords, place, calendar entries, views and contacts of an object
        /// from this mapper's own database, found by the object's LBObjectGUID.
        /// </summary>
        void Populate(ILBObject lbObject, int mask, int flags);
    }

    public class LBDatabaseMapperClass : ILBDatabaseMapper
    {
        private const string ROOT = "LifeblogDatabase";
        private const string FILE = "File";

        private ILBConnectionInfo _connInfo;
        private XmlDocument _database;
        private readonly Dictionary<string, XmlElement> _objects = new Dictionary<string, XmlElement>();

        public void Init(ILBConnectionInfo connInfo, int flags)
        {
            XmlDocument database = new XmlDocument();
            using (Stream file = File.OpenRead(connInfo.DatabasePath))
                database.Load(file);
            if (database.DocumentElement.Name != ROOT)
                throw new InvalidDataException(connInfo.DatabasePath + " is not a " + ROOT + " document");
            _connInfo = connInfo;
            _database = database;
            _objects.Clear();
            foreach (XmlElement element in database.DocumentElement.GetElementsByTagName("Object"))
                _objects[element.GetAttribute("LBObjectGUID")] = element;
        }

        public object GetLBObjects(int objectKind, DateTime fromTime, DateTime toTime, int fromID, int toID,
            int sortOrder, int maxCount, object mimeTypes, object keywords, bool favouritesOnly,
            object views, bool descending)
        {
            CheckInit();
            LBObjectEnumClass result = new LBObjectEnumClass();
            foreach (XmlElement element in _database.DocumentElement.GetElementsByTagName("Object"))
                result.Items.Add(new LBObjectClass { LBObjectGUID = element.GetAttribute("LBObjectGUID") });
            return result;
        }

        public void Populate(ILBObject lbObject, int mask, int flags)
        {
            CheckInit();
            LBObjectClass obj = (LBObjectClass)lbObject;
            XmlElement element;
            if (!_objects.TryGetValue(obj.LBObjectGUID, out element))
                throw new ArgumentException("No object " + obj.LBObjectGUID + " in the database", "lbObject");

            obj.Tags = Children<LBObjectKeywordClass>(element, "Tag");
            obj.LocationTags = Children<LBObjectKeywordClass>(element, "LocationTag");
            obj.Views = Children<LBViewClass>(element, "View");
            obj.ContextCalendar = Children<LBContextCalendarClass>(element, "Calendar");
            LBObjectEnumClass recipients = Children<LBContactClass>(element, "Recipient");
            obj.Recipients = recipients;
            obj.RecipientCount = recipients == null ? 0 : recipients.GetCount();
            LBObjectEnumClass place = Children<LBPlaceClass>(element, "Place");
            obj.Place = place == null ? null : place.GetAt(0);
            LBObjectEnumClass sender = Children<LBContactClass>(element, "Sender");
            obj.Sender = sender == null ? null : sender.GetAt(0);

            Fill(obj, element);
            if (element.HasAttribute(FILE))
                obj.FullPath = Path.Combine(_connInfo.DataStorePath, element.GetAttribute(FILE));
        }

        private void CheckInit()
        {
            if (_database == null)
                throw new InvalidOperationException("The database mapper is not initialised");
        }

        /// <summary>
        /// The child elements of that name, each read into a new T; null when there are none.
        /// </summary>
        private static LBObjectEnumClass Children<T>(XmlElement element, string name) where T : new()
        {
            LBObjectEnumClass result = new LBObjectEnumClass();
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.Name == name)
                {
                    T child = new T();
                    Fill(child, (XmlElement)node);
                    result.Items.Add(child);
                }
            }
            return result.GetCount() > 0 ? result : null;
        }

        /// <summary>
        /// Sets each attribute of the element to the field of the same name; dates are read in the
        /// XML form, for example 2006-05-14T10:30:00.
        /// </summary>
        private static void Fill(object target, XmlElement element)
        {
            foreach (XmlAttribute field in element.Attributes)
            {
                if (field.Name == FILE && target is LBObjectClass)
                    continue;
                PropertyInfo property = target.GetType().GetProperty(field.Name);
                if (property == null || property.PropertyType == typeof(object))
                    throw new InvalidDataException("Unknown field " + field.Name + " of " + element.Name);
                object value = property.PropertyType == typeof(DateTime)
                    ? XmlConvert.ToDateTime(field.Value, XmlDateTimeSerializationMode.RoundtripKind)
                    : Convert.ChangeType(field.Value, property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(target, value, null);
            }
        }
    }
}
