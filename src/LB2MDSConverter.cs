using Nokia.MPlatform.MItems;
using Nokia.MPlatform.MDataStore;

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

using LBEnumLib;
using LBDomainObjectsLib;
using LBDatabaseMapperLib;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// This class is used for conversion of lifeblog domain objects into 
    /// Datastore items.
    /// </summary>
    public class LB2MDSConverter
    {
        private const string LBMIMETYPE_BLOG = "application/vnd.nokia.lifeblog.blogpost";
        private const string LBMIMETYPE_LBMMS = "application/vnd.nokia.lifeblog.mms";
        private const string LBMIMETYPE_LBSMS = "application/vnd.nokia.lifeblog.sms";
        private const string LBMIMETYPE_LBVMG = "application/vnd.nokia.lifeblog.vmg";
        private const string LBMIMETYPE_PCMMS = "application/vnd.nokia.pcsuite.mms";
        private const string LBMIMETYPE_AUDIO = "audio/amr";
        private const string LBMIMETYPE_JPG = "image/jpeg";
        private const string LBMIMETYPE_TEXT = "text/plain";
        private const string LBMIMETYPE_3GPP = "video/3gpp";
        private const string LBMIMETYPE_MP4 = "video/mp4";

        private const int MAX_TEXT_NOTE_SIZE = 1024;

        /// <summary>
        /// Reference to Lifeblog datastore
        /// </summary>
        IMDataStore m_DS;

        /// <summary>
        /// Reference to database mapper
        /// </summary>
        ILBDatabaseMapper m_DB;

        /// <summary>
        /// The converter that owns this instance
        /// </summary>
        private LifeblogDBConverter _lbdbconverter;

        protected string GetLocalizedStr(string ID)
        {
            return _lbdbconverter.GetLocalizedStr( ID );
        }

        /// <summary>
        /// Reference to MDS
        /// </summary>
        protected IMDataStore DataStore
        {
            get
            {
                return _lbdbconverter.DataStore;
            }
        }

        /// <summary>
        /// List of failed items
        /// </summary>
        List<ILBObject> failedObjects;
        public List<ILBObject> FailedObjects
        {
            get
            {
                return failedObjects;
            }
        }

        /// <summary>
        /// Maps an item GUID, in the "{...}" form, to the item already in the datastore. Convert
        /// uses it to skip objects that already exist, or to reuse the stored item when the source
        /// object is newer.
        /// </summary>
        Dictionary<string, IMItem> m_itemGUIDMap = new Dictionary<string, IMItem>();

        /// <summary>
        /// Maps a tag title to tag object
        /// </summary>
        Dictionary<string, IMItem> m_tagMap = new Dictionary<string, IMItem>();

        /// <summary>
        /// Maps a location context identifier to location context
        /// </summary>
        Dictionary<string, IMItem> m_placeMap = new Dictionary<string, IMItem>();

        /// <summary>
        /// Maps lifeblog place to with LocationTag
        /// </summary>
        Dictionary<string, IMItem> m_locationTagMap = new Dictionary<string, IMItem>();

        /// <summary>
        /// Maps a contact identifier to contact context
        /// </summary>
        Dictionary<string, IMItem> m_contactMap = new Dictionary<string, IMItem>();

        /// <summary>
        /// Maps Lifeblog albums (by Year) to MDS albums
        /// </summary>
        Dictionary<int, IMItem> m_LifeblogAlbumMap = new Dictionary<int, IMItem>();

        /// <summary>
        /// Constructor. Constructs converter with datastore reference
        /// </summary>
        /// <param name="ds">reference to datastore</param>
        public LB2MDSConverter(IMDataStore ds, ILBDatabaseMapper idb)
        {
            m_DS = ds;
            m_DB = idb;
        }

        /// <summary>
        /// Initializes the converter
        /// </summary>
        public void Initialize(LifeblogDBConverter lbdbconverter)
        {
            _lbdbconverter = lbdbconverter;
            failedObjects = new List<ILBObject>();

            // Clear cached data
            m_tagMap.Clear();
            m_placeMap.Clear();
            m_itemGUIDMap.Clear();
            m_locationTagMap.Clear();
            m_contactMap.Clear();
            m_LifeblogAlbumMap.Clear();

            // System albums are created before the album scan. This assumes the favourites album
            // used by SetItemAlbums exists once this call returns.
            MDataStoreUtils.CreateSystemAlbums(DataStore);

            IMEnum iEnumAlbums = m_DS.Get("Album", "", "");
            foreach (IMItem album in iEnumAlbums)
            {
                string strTitle = (string)album.Properties["Title", MDSConstants.NS_DATASTORE_MDE];
                // A yearly album is recognised by its title: the localized prefix, a space, then a
                // year. For example, a prefix "Lifeblog" gives "Lifeblog 2005", which maps to
                // 2005. Titles with any other suffix are ignored.
                string strPrefix = GetLocalizedStr("IDS_LIFEBLOG") + " ";
                if (strTitle.StartsWith(strPrefix))
                {
                    int year = -1;
                    // Dictionary.Add throws if two existing albums parse to the same year.
                    if (int.TryParse(strTitle.Substring(strPrefix.Length), out year))
                        m_LifeblogAlbumMap.Add(year, album);
                }
            }

            // iTerate through MDS, and build a list of items, with item identifier as key
            // so that proper comparisons can be made faster.
            IMEnum iEnum = m_DS.Get("Item", "", "");
            foreach (IMItem item in iEnum)
            {
                // Add throws if the store returns the same GUID twice.
                m_itemGUIDMap.Add(item.GUID, item);
            }

            // iTerate through all existing tag, locatin context, contact context, and location tags,
            // so that we know not to create duplicates of any of those items in the following
            // create code.
            string filter = "Item.ItemType=\"" + MDSConstants.MIMETYPE_TAG + "\"";
            iEnum = m_DS.Get("Tag", filter, "");
            foreach (IMItem item in iEnum)
            {
                // Only the first tag with a given title is cached. Later duplicates in the store
                // are ignored, not merged.
                if (!m_tagMap.ContainsKey((string)item.Properties["Title", MDSConstants.NS_DATASTORE_MDE]))
                    m_tagMap.Add((string)item.Properties["Title", MDSConstants.NS_DATASTORE_MDE], item);
            }

            iEnum = m_DS.Get("LocationContext", "", "");
            foreach (IMItem item in iEnum)
            {
                string key = MakeLocationContextIdentifier(item);
                if (!m_placeMap.ContainsKey(key))
                    m_placeMap.Add(key, item);
            }

            filter = "Item.ItemType=\"" + MDSConstants.MIMETYPE_LOCATIONTAG + "\"";
            iEnum = m_DS.Get("LocationTag", filter, "");
            foreach (IMItem item in iEnum)
            {
                string key = MakeLocationTagIdentifier(item);
                if (!m_locationTagMap.ContainsKey(key))
                    m_locationTagMap.Add(key, item);
            }

            iEnum = m_DS.Get("ContactContext", "", "");
            foreach (IMItem item in iEnum)
            {
                string key = MakeContactIdentifier(item);
                if (!m_contactMap.ContainsKey(key))
                    m_contactMap.Add(key, item);
            }
        }

        /// <summary>
        /// Converts and adds a given lifeblog object to datastore
        /// </summary>
        /// <param name="lbObj">The object that is to be converted and added to datastore</param>
        /// <returns>indicates success/fail/skip of this operation</returns>
        public int ConvertAndAdd(ILBObjectEnum lbObjectIDs, int nFromIndex, int nCount, bool needsPopulate)
        {
            // m_DS and m_DB are the references passed to the constructor. DataStore is read
            // through the owning converter, so Initialize must have run before this call.
            if (m_DS == null || m_DB == null)
                throw new Exception("MDatastore or LB Database not initialized.");

            ILBObject failedObj = null;
            int nFailedBefore = failedObjects.Count;
            // Clamps the range to the end of the enumeration. For example, with 10 objects, a
            // start of 8 and a count of 5, the loop runs over indexes 8 and 9 only.
            int to = Math.Min(lbObjectIDs.GetCount(), nFromIndex + nCount);
            IMEnum eEnum = new MEnumClass();
            for (int nLBObjIndex = nFromIndex; nLBObjIndex < to; ++nLBObjIndex)
            {
                ILBObject lbObj = null;
                try
                {
                    IMItem item = new MItemClass();

                    lbObj = (ILBObject)lbObjectIDs.GetAt(nLBObjIndex);
                    if (needsPopulate)
                        m_DB.Populate(lbObj, (int)LBDBPopulateMask.LBDBPO_ALL, 0);

                    if (!File.Exists(lbObj.FullPath))
                    {
                        failedObjects.Add(lbObj);
                        continue;
                    }
                    if (!TextNoteCheck(lbObj))
                    {
                        failedObjects.Add(lbObj);
                        continue;
                    }
                    // Set only after both checks pass, for the single-object call below.
                    failedObj = lbObj;
                    IMEnum result = Convert(item, lbObj);
                    // Convert returns null when the GUID already exists and the stored item is at
                    // least as new. Nothing is queued for that object.
                    if (result == null)  //this item has already existed in the datastore
                        continue;
                    else
                        eEnum.AddAll((MEnum)result);
                }
                catch (Exception ex)
                {
                    // The object that threw is recorded; when GetAt itself throws there is none.
                    if (lbObj != null)
                        failedObjects.Add(lbObj);
                    _lbdbconverter.ReportException( ex );
                }
            }
            try
            {
                // The whole batch, including items, tags, contexts and links, is added in one call
                // with duplicates ignored.
                IMEnum result = AddItemToDS(eEnum);
                _lbdbconverter.ReportItemsAddedtoDS( result );
            }
            catch (Exception ex)
            {
                // Nothing of the batch was stored, so the tags, places, location tags, contacts
                // and albums that it created are dropped from the caches to be created again.
                Uncache(eEnum);

                // A single-object call that still fails is recorded and stops here. This ends the
                // per-object retry below, so it cannot recurse again.
                if (nCount == 1 && failedObj != null)
                {
                    failedObjects.Add(failedObj);
                    _lbdbconverter.ReportException( ex );
                    return 1;
                }

                // it failed to add this batch of items, invoke it again with single item in order to add as many items as possible;
                // the objects that failed in this batch are recorded again by those calls
                failedObjects.RemoveRange(nFailedBefore, failedObjects.Count - nFailedBefore);
                for (int nLBObjIndex = nFromIndex; nLBObjIndex < to; ++nLBObjIndex)
                {
                    ConvertAndAdd(lbObjectIDs, nLBObjIndex, 1, needsPopulate);
                }
            }

            // Returns the size of the requested range even when some objects failed or were
            // skipped. Those objects are recorded in FailedObjects instead.
            return to - nFromIndex;
        }

        /// <summary>
        /// Removes the items of a batch that the store refused from the caches that hold them.
        /// </summary>
        private void Uncache(IMEnum refused)
        {
            HashSet<IMItem> items = new HashSet<IMItem>();
            foreach (IMItem item in refused)
                items.Add(item);
            Uncache(m_tagMap, items);
            Uncache(m_placeMap, items);
            Uncache(m_locationTagMap, items);
            Uncache(m_contactMap, items);
            Uncache(m_LifeblogAlbumMap, items);
        }

        private static void Uncache<TKey>(Dictionary<TKey, IMItem> map, HashSet<IMItem> items)
        {
            foreach (KeyValuePair<TKey, IMItem> entry in new List<KeyValuePair<TKey, IMItem>>(map))
                if (items.Contains(entry.Value))
                    map.Remove(entry.Key);
        }

        /// <summary>
        /// Converts an ILBObject to an IMEnum object. In addition to the object itself,
        /// the ILBObject's metadata items may also be converted to Datastore and added
        /// to an IMEnum differently from object itself. These link information is passed
        /// onto the IMEnum
        /// </summary>
        /// <param name="item">IMItem</param>
        /// <param name="obj">The object that is to be converted</param>
        /// <returns></returns>
        protected IMEnum Convert(IMItem item, ILBObject obj)
        {
            IMEnum result = new MEnumClass();
            // add the main item, and all links and new datastore related items
            string guid = "{" + obj.LBObjectGUID + "}";
            // The store keeps GUIDs in braces, so the source GUID gets the same wrapping before
            // the lookup.
            if (!m_itemGUIDMap.ContainsKey(guid))
            {
                item = ConvertLBObject(obj);
                result.Add(item, Missing.Value);
            }
            else
            {
                // An existing item is reused only when the source object is newer. The properties
                // of the stored item are not rewritten, but tags, albums, contexts and links are
                // built again against it.
                if (obj.LastModifiedTime > (DateTime)m_itemGUIDMap[guid].Properties["LastModifiedDate", MDSConstants.NS_DATASTORE_MDE])
                {
                    item = m_itemGUIDMap[guid];
                }
                else
                    return null;
            }

            IMEnum imenumItemTags = SetItemTags(item, obj);
            // SetItemTags returns null when the object has no tags or location tags.
            // CreateLinkToLifeblogAlbum also returns null for a null item or an item with no
            // CreationDate. AddAll receives these values unchanged.
            result.AddAll((MEnum)imenumItemTags);

            IMEnum imenumItemAlbums = SetItemAlbums(item, obj);
            result.AddAll((MEnum)imenumItemAlbums);

            IMEnum imenumCalendarEntry = SetCalendarEntries(item, obj);
            result.AddAll((MEnum)imenumCalendarEntry);

            IMEnum imenumLocationEntry = SetLocations(item, obj);
            result.AddAll((MEnum)imenumLocationEntry);

            IMEnum imenumContacts = SetContacts(item, obj);
            result.AddAll((MEnum)imenumContacts);

            IMEnum imenumLifeblogAlbum = CreateLinkToLifeblogAlbum(item);
            result.AddAll((MEnum)imenumLifeblogAlbum);

            return result;
        }

        /// <summary>
        /// This method converts ILBObject to IMItem. It also returns an output parameter
        /// containing data from lifeblog that can't directly be put as Datastore property.
        /// </summary>
        /// <param name="lbObj">ILBObject that is to be converted to datastore</param>
        /// <returns>Returns the converted object as IMItem</returns>
        protected IMItem ConvertLBObject(ILBObject lbObj)
        {
            IMItem result = new MItemClass();

            // The order of these calls matters. SetPropertiesByItemType switches on the SchemaType
            // set here, and it reads and removes the URI set by SetItemProperties.
            SetItemType(result, lbObj);

            SetItemProperties(result, lbObj);

            SetPropertiesByItemType(result, lbObj);

            return result;
        }

        /// <summary>
        /// Adds the IMEnum to datastore
        /// </summary>
        /// <param name="eEnum">IMEnum containing all items and link that are to be added to MDS</param>
        /// <returns></returns>
        protected IMEnum AddItemToDS(IMEnum eEnum)
        {
            return (IMEnum)m_DS.Add(eEnum, EMDataStoreAddFlags.MDS_ADD_IGNOREDUPLICATES);
        }

        /// <summary>
        /// Sets the type of the datastore item by translating the ILBObject's type.
        /// </summary>
        /// <param name="item">Datastore Item to be converted</param>
        /// <param name="lbObj">The ILBObject from lifeblog that is to be converted</param>
        protected void SetItemType(IMItem item, ILBObject lbObj)
        {
            // Any MIME type not listed here becomes "Item". SetPropertiesByItemType then throws
            // for it, and the object is recorded as failed.
            switch (lbObj.ObjectMimeType)
            {
                case LB2MDSConverter.LBMIMETYPE_AUDIO:
                    item.SchemaType = "Audio";
                    break;
                case LB2MDSConverter.LBMIMETYPE_JPG:
                    item.SchemaType = "Image";
                    break;
                case LB2MDSConverter.LBMIMETYPE_MP4:
                case LB2MDSConverter.LBMIMETYPE_3GPP:
                    item.SchemaType = "Video";
                    break;
                case LB2MDSConverter.LBMIMETYPE_TEXT:
                    item.SchemaType = "TextNote";
                    break;
                case LB2MDSConverter.LBMIMETYPE_LBSMS:
                case LB2MDSConverter.LBMIMETYPE_LBVMG:
                    item.SchemaType = "Message";
                    break;
                case LB2MDSConverter.LBMIMETYPE_PCMMS:
                case LB2MDSConverter.LBMIMETYPE_LBMMS:
                    item.SchemaType = "Message";
                    break;
                case LB2MDSConverter.LBMIMETYPE_BLOG:
                    item.SchemaType = "BlogEntry";
                    break;
                default:
                    item.SchemaType = "Item";
                    break;
            }

        }

        /// <summary>
        /// Sets the properties that depend on the schema type of the Datastore item.
        /// </summary>
        /// <param name="item">Datastore Item in context</param>
        /// <param name="lbObj">The ILBObject to be converted.</param>
        protected void SetPropertiesByItemType(IMItem item, ILBObject lbObj)
        {
            switch (item.SchemaType)
            {
                case "Image":
                    SetFileProperties(item, lbObj);
                    SetMediaItemProperties(item, lbObj);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                case "Audio":
                    SetFileProperties(item, lbObj);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                case "Video":
                    SetFileProperties(item, lbObj);
                    SetMediaItemProperties(item, lbObj);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                case "TextNote":
                    SetTextNotesText(item);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                case "Message":
                    SetMessageProperties(item, lbObj);
                    SetFileProperties(item, lbObj);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                case "BlogEntry":
                    SetFileProperties(item, lbObj);
                    SetBlogEntryProperties(item, lbObj);
                    SetNokiaPhotosProperties(item, lbObj);
                    break;
                // This is reached for any MIME type not in SetItemType's list, because the schema
                // type is "Item". The exception fails the object.
                default:
                    string strMessage = "Unknown Item type. Supported types: ";
                    strMessage += "Image, ";
                    strMessage += "Audio, ";
                    strMessage += "Video, ";
                    strMessage += "TextNote, ";
                    strMessage += "Message, ";
                    strMessage += "BlogEntry";
                    throw new ArgumentException(strMessage, "IMItem.ItemType");
            }
        }

        /// <summary>
        /// This property groups up all those Datastore to Lifeblog property mapping
        /// that are based on the object itself. These properties are more or less
        /// common across all the items.
        /// </summary>
        /// <param name="result">Datastore Item in context</param>
        /// <param name="obj">The ILBObject to be converted.</param>
        protected void SetItemProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                item.GUID = "{" + lbObj.LBObjectGUID + "}";

                item.Properties["URI", MDSConstants.NS_DATASTORE_MDE] = lbObj.FullPath;

                item.Properties["CreationDate", MDSConstants.NS_DATASTORE_MDE] = lbObj.ObjectTime;
                item.Properties["ImportDate", MDSConstants.NS_DATASTORE_DS] = lbObj.ImportDate;
                item.Properties["LastModifiedDate", MDSConstants.NS_DATASTORE_MDE] = lbObj.LastModifiedTime;

                // use "image/jpeg" if image file
                item.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = lbObj.ObjectMimeType != null ? lbObj.ObjectMimeType : MDSConstants.MIMETYPE_NPITEM;

                item.Properties["Title", MDSConstants.NS_DATASTORE_MDE] = (lbObj.Name == null ? "" : lbObj.Name);

                // A negative size is treated as unknown, and the Size property is left unset.
                if (lbObj.Size >= 0) item.Properties["Size", MDSConstants.NS_DATASTORE_MDE] = lbObj.Size;
            }
        }

        /// <summary>
        /// Sets tags and location tags to the converted Datastore Item. Returns IMEnum
        /// in case if any new tag item creation is needed
        /// </summary>
        /// <param name="item">Datastore Item to which it must be set</param>
        /// <param name="obj">The lifeblog domain object to be converted to Datastore item</param>
        /// <returns>IMEnum object containing Datastore items/links that are to be added to MDS</returns>
        protected IMEnum SetItemTags(IMItem item, ILBObject lbObj)
        {
            List<string> lstTagGUIDs = new List<string>();
            // Returns null, not an empty enumeration, when there is nothing to tag. Callers must
            // allow for that.
            if (lbObj != null && (lbObj.Tags != null || lbObj.LocationTags != null))
            {
                IMEnum result = new MEnumClass();

                if (lbObj.Tags != null)
                    result.AddAll((MEnum)CreateTags((ILBObjectEnum)lbObj.Tags, lstTagGUIDs));
                if (lbObj.LocationTags != null)
                    result.AddAll((MEnum)CreateLocationTags(lbObj, lstTagGUIDs));

                // Each GUID gets its own link. The same tag listed twice on one object produces
                // two links.
                for (int i = 0; i < lstTagGUIDs.Count; i++)
                {
                    string strTagGUID = lstTagGUIDs[i];
                    IMItem tagLink = MDataStoreUtils.CreateLink(item.GUID, strTagGUID, MDSConstants.LINKTYPE_RELATED);
                    result.Add(tagLink, Missing.Value);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Creates Tag Items from given list of ILBObjectKeyword. Also returns
        /// an sets of tag names (output parameter)
        /// </summary>
        /// <param name="lbTags">ILBObjectEnum containing ILBObjectKeyword objects</param>
        /// <returns>IMEnum object containing Datastore items that are to be added to MDS</returns>
        protected IMEnum CreateTags(ILBObjectEnum lbTags, List<string> lstTagGUIDs)
        {
            IMItem tagItem;
            ILBObjectKeyword lbKw;
            IMEnum result = new MEnumClass();

            string guid = null;
            if (lbTags != null)
            {
                for (int i = 0, nCount = lbTags.GetCount(); i < nCount; i++)
                {
                    lbKw = (ILBObjectKeyword)lbTags.GetAt(i);
                    // Keywords are compared after trimming, so " beach" and "beach" share one tag.
                    // New tags are cached at once, so later objects in this run link to them, not
                    // to a second copy.
                    if (lbKw != null && lbKw.Keyword != null && !m_tagMap.ContainsKey(lbKw.Keyword.Trim()))
                    {
                        tagItem = CreateTag(lbKw);
                        if (tagItem != null)
                        {
                            m_tagMap.Add(lbKw.Keyword.Trim(), tagItem);
                            result.Add(tagItem, Missing.Value);
                            guid = tagItem.GUID;
                        }
                    }
                    else
                    {
                        // This branch is also reached when lbKw or its Keyword is null. In that
                        // case the lookup dereferences it and throws.
                        guid = m_tagMap[lbKw.Keyword.Trim()].GUID;
                    }

                    if (guid != null && guid.Length > 0)
                        lstTagGUIDs.Add(guid);

                    guid = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates tag item from given ILBObjectKeyword object
        /// </summary>
        /// <param name="lbKw">ILBObjectKeyword to be converted</param>
        /// <returns>Datastore item created and added</returns>
        protected IMItem CreateTag(ILBObjectKeyword lbKw)
        {
            if (lbKw != null && lbKw.Keyword != null)
                return MDataStoreUtils.CreateTag(DataStore, lbKw.Keyword.Trim());
            else
                return null;
        }

        /// <summary>
        /// Creates Location Tag Items from given list of ILBObject. Also returns
        /// an sets of tag names (output parameter)
        /// </summary>
        /// <param name="lbTags">ILBObject to be converted to CreateLocationTag. It actually converts
        /// ILBObject's Keyword</param>
        /// <returns>IMEnum object containing Datastore items that are to be added to MDS</returns>
        protected IMEnum CreateLocationTags(ILBObject lbObj, List<string> lstTagGUIDs)
        {
            IMItem tagItem;
            ILBObjectKeyword lbKw;
            IMEnum result = new MEnumClass();

            string guid = null;
            ILBObjectEnum lbTags = (ILBObjectEnum)lbObj.LocationTags;
            if (lbTags != null)
            {
                for (int i = 0, nCount = lbTags.GetCount(); i < nCount; i++)
                {
                    lbKw = (ILBObjectKeyword)lbTags.GetAt(i);

                    // Every location tag on the object is created with the object's single place.
                    // A tag seen first with one place is reused for later objects, even if their
                    // places differ.
                    LBDomainObjectsLib.ILBPlace Place = (LBDomainObjectsLib.ILBPlace)lbObj.Place;
                    // A keyword type of 8 makes an AutoLocation tag, and every other type makes
                    // a Normal one. MakeLocationTagIdentifier uses the same rule, so the cache
                    // keys match.
                    MDSConstants.ENPLocationTagTypes type = lbKw.KeywordType == 8 ? MDSConstants.ENPLocationTagTypes.AutoLocation : MDSConstants.ENPLocationTagTypes.Normal;
                    string key = MakeLocationTagIdentifier(lbKw);
                    if (!m_locationTagMap.ContainsKey(key))
                    {
                        tagItem = CreateLocationTag(lbKw.Keyword.Trim(), Place, type);
                        result.Add(tagItem, Missing.Value);
                        guid = tagItem.GUID;
                        m_locationTagMap.Add(key, tagItem);
                    }
                    else
                    {
                        guid = m_locationTagMap[key].GUID;
                    }

                    if (guid != null && guid.Length > 0)
                        lstTagGUIDs.Add(guid);

                    guid = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts ILBObject's Message specific properties to Datastore Specific properties.
        /// </summary>
        /// <param name="item">Datastore item in context</param>
        /// <param name="obj">ISBObject to be converted</param>
        protected void SetMessageProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                // is the message Received or Sent
                bool received = lbObj.LBSubTypeID == (int)LBEnumLib.ELBObjectSubtype.LBObjectSubtype_Recvd;

                item.Properties["Received", MDSConstants.NS_DATASTORE_MDE] = received;
                switch (lbObj.ObjectMimeType)
                {
                    case LB2MDSConverter.LBMIMETYPE_LBMMS:
                    case LB2MDSConverter.LBMIMETYPE_PCMMS:
                        // MMS items keep their URI and point to the message file. Only the
                        // ItemType is replaced.
                        item.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = MDSConstants.MIMETYPE_MMS;
                        break;
                    case LB2MDSConverter.LBMIMETYPE_LBSMS:
                    case LB2MDSConverter.LBMIMETYPE_LBVMG:
                        // both LBMMSGTYPE_SMS and LBMMSGTYPE_VMG
                        item.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = MDSConstants.MIMETYPE_SMS; // both vmg and sms use this as SMS

                        // read the sms from file and use for text property
                        string strURI = (string)item.Properties["URI", MDSConstants.NS_DATASTORE_MDE];
                        // For SMS and VMG the file text is stored inside the item, so the URI is
                        // removed whether or not the file exists.
                        item.Properties.Remove("URI", MDSConstants.NS_DATASTORE_MDE);
                        if (File.Exists(strURI))
                        {
                            TextReader txtReader = new StreamReader(strURI);
                            item.Properties["MessageText", MDSConstants.NS_DATASTORE_MDE] = txtReader.ReadToEnd();
                            txtReader.Close();
                        }
                        break;
                }
            } // eof lbObj !null
        }

        /// <summary>
        /// textnote contains a link to file that contains the text of the note. This function looks
        /// for the file and copies the text and delete URI property in MDS.
        /// </summary>
        /// <param name="item">Datstore item in context</param>
        protected void SetTextNotesText(IMItem item)
        {
            string strURI = GetStringProperty(item, "URI", MDSConstants.NS_DATASTORE_MDE);
            // The URI is removed before the file is read. If the file is missing, the note ends up
            // with no URI and no text.
            item.Properties.Remove("URI", MDSConstants.NS_DATASTORE_MDE);
            if (File.Exists(strURI))
            {
                TextReader txtReader = new StreamReader(strURI);
                item.Properties["Text", MDSConstants.NS_DATASTORE_NP] = txtReader.ReadToEnd();

                // The ItemType is forced to text/plain only after the text has been read
                // successfully.
                item.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = LB2MDSConverter.LBMIMETYPE_TEXT;

                txtReader.Close();
            }
        }

        /// <summary>
        /// Converts and sets the image/video specific properties to Datastore data types
        /// </summary>
        /// <param name="item">IMItem to which the properties need to be set</param>
        /// <param name="obj">The lifeblog object to be converted</param>
        protected void SetMediaItemProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj != null)
            {
                item.Properties["Width", MDSConstants.NS_DATASTORE_MDE] = lbObj.Width;
                item.Properties["Height", MDSConstants.NS_DATASTORE_MDE] = lbObj.Height;

                // Duration and access count are written only when the helper checks accept them.
                // Width and height are always copied.
                if (MDataStoreUtils.IsValidDateTime(lbObj.Duration))
                    item.Properties["Duration", MDSConstants.NS_DATASTORE_MDE] = lbObj.Duration;

                if (MDataStoreUtils.IsValidLong(lbObj.NumberOfAccesses))
                    item.Properties["AccessCount", MDSConstants.NS_DATASTORE_MDE] = lbObj.NumberOfAccesses;
            }
        }

        /// <summary>
        /// Converts and sets File specific properties
        /// </summary>
        /// <param name="item">IMItem to which the properties need to be set</param>
        /// <param name="obj">The lifeblog object to be converted</param>
        protected void SetFileProperties(IMItem item, ILBObject lbObj)
        {
            if (lbObj.Hash != null)
                item.Properties["HashMD5", MDSConstants.NS_DATASTORE_DS] = lbObj.Hash;

            if (lbObj.Pathname != null)
                item.Properties["FolderPath", MDSConstants.NS_DATASTORE_DS] = lbObj.Pathname;
        }

        protected IMEnum SetItemAlbums(IMItem item, ILBObject lbObj)
        {
            IMEnum eReturn = new MEnumClass();
            ILBObjectEnum lbAlbums = (ILBObjectEnum)lbObj.Views;
            if (lbAlbums != null)
            {
                for (int i = 0; i < lbAlbums.GetCount(); ++i)
                {
                    ILBView lbAlbum = (ILBView)lbAlbums.GetAt(i);
                    // Only the favourites view is mapped. Other views are ignored, and the loop
                    // stops at the first favourites view found.
                    if ((lbAlbum != null) && (lbAlbum.ViewType == (int)LBEnumLib.ELBViewTypes.LBViewTypes_Favourites))
                    {
                        IMItem itemLink = MDataStoreUtils.AddItemToAlbum(item.GUID, MDSConstants.ITEMIDENT_ALBUM_FAVORITE);
                        eReturn.Add(itemLink);

                        // Mark item as favourite
                        item.Properties["Favorite", MDSConstants.NS_DATASTORE_NP] = (Boolean)true;
                        break;
                    }
                }
            }

            return eReturn;
        }

        /// <summary>
        /// Converts ILBObject's CalendarContext objects to MDS items
        /// </summary>
        /// <param name="eEnum">output containing all calendar context items and metadata link items that </param>
        /// <param name="csItem">the MDS item to which these calendar context items correspond</param>
        /// <param name="obj">The domain object that is to be converted</param>
        protected IMEnum SetCalendarEntries(IMItem item, ILBObject lbObj)
        {
            IMEnum result = new MEnumClass();
            // Any failure here is swallowed. The calendar entries and links built before the
            // failure are still returned, and the item itself is not marked failed.
            try
            {
                // ILBContextCalendar* - more than 1 allowed
                ILBObjectEnum lbCalenders = (ILBObjectEnum)lbObj.ContextCalendar;
                if (lbCalenders != null)
                {
                    for (int i = 0; i < lbCalenders.GetCount(); i++)
                    {
                        ILBContextCalendar lbCalendar = (ILBContextCalendar)lbCalenders.GetAt(i);

                        // always create a new CalendarContext
                        IMItem mdsCalendar = new MItemClass();
                        // Calendar contexts are never deduplicated. Each conversion, including a
                        // reconversion of an updated item, creates new ones.
                        mdsCalendar.GUID = "{" + System.Guid.NewGuid() + "}";
                        mdsCalendar.SchemaType = "CalendarContext";

                        mdsCalendar.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = MDSConstants.MIMETYPE_CALENDARCONTEXT;
                        mdsCalendar.Properties["Title", MDSConstants.NS_DATASTORE_MDE] = GetCalendarDescription(lbCalendar); ;
                        mdsCalendar.Properties["CalendarType", MDSConstants.NS_DATASTORE_MDE] = lbCalendar.EntryType;

                        DateTime startTime = GetCalendarStartTime(lbObj, lbCalendar);
                        // DateTime.MinValue means no time could be parsed. The property is then
                        // left unset instead of being stored as year 1.
                        if (startTime != DateTime.MinValue)
                            mdsCalendar.Properties["StartTime", MDSConstants.NS_DATASTORE_MDE] = startTime;
                        DateTime endTime = GetCalendarEndTime(lbObj, lbCalendar);
                        if (endTime != DateTime.MinValue)
                            mdsCalendar.Properties["EndTime", MDSConstants.NS_DATASTORE_MDE] = endTime;
                        result.Add(mdsCalendar);

                        // add the link as well
                        IMItem linkItem = MDataStoreUtils.CreateLink(item, mdsCalendar, MDSConstants.LINKTYPE_RELATED, MDSConstants.ENPDatastoreLinkTypes.Dependent);
                        result.Add(linkItem);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Parses the description field of a ILBContextCalendar to get the description of the event
        /// </summary>
        /// <param name="cntxCal">The ILBContextCalendar to be parsed</param>
        /// <returns>parsed description</returns>
        protected string GetCalendarDescription(ILBContextCalendar cntxCal)
        {
            if (cntxCal != null)
            {
                string txtEvent = cntxCal.Description;
                if (txtEvent != null)
                {
                    // first token is the country. From this point onwards
                    // the list may contain only location or Date or Time
                    string[] calendarEntries = txtEvent.Split(new char[] { ',' });
                    for (int i = 0; i < calendarEntries.Length; i++)
                    {
                        System.DateTime[] dates = ParseDates(calendarEntries[i]);
                        if (dates != null && dates.Length > 0)
                        {
                            string retval = calendarEntries[0];
                            // j stops before i, so the token holding the date is left out of the
                            // title.
                            for (int j = 1; j < i; j++)
                                retval += "," + calendarEntries[j];
                            return retval;
                        }
                    }
                    return txtEvent;
                }
            }
            return "";
        }

        /// <summary>
        /// Parses the description field of a ILBContextCalendar to get the start time of event
        /// </summary>
        /// <param name="cntxCal">The ILBContextCalendar to be parsed</param>
        /// <returns>parsed description</returns>
        protected DateTime GetCalendarStartTime(ILBObject obj, ILBContextCalendar cntxCal)
        {
            if (cntxCal == null || cntxCal.Description == null)
                return DateTime.MinValue;
            string txtEvent = cntxCal.Description;

            string[] calendarEntries = txtEvent.Split(new char[] { ',' });
            switch (cntxCal.EntryType)
            {
                case (int)ELBContextCalendarTypes.LBCalendarType_CalendarEvent:
                case (int)ELBContextCalendarTypes.LBCalendarType_Task:
                    // first token is the country. From this point onwards
                    // the list may contain only location or Date or Time
                    for (int i = 0; i < calendarEntries.Length; i++)
                    {
                        System.DateTime[] dates = ParseDates(calendarEntries[i]);
                        if (dates != null && dates.Length > 0)
                        {
                            DateTime retval = dates[0];
                            for (int j = i + 1; j < calendarEntries.Length; j++)
                            {
                                System.DateTime[] times = ParseTimes(calendarEntries[j]);
                                if (times != null && times.Length > 0)
                                {
                                    // this could be the second occurance of time, discard it
                                    retval = new DateTime(retval.Year, retval.Month, retval.Day,times[0].Hour, times[0].Minute, times[0].Second);
                                }
                            }
                            return retval;
                        }
                    }
                    break;
                case (int)ELBContextCalendarTypes.LBCalendarType_Anniversary:
                    // For anniversaries only the month and day of the object's UTC time are used,
                    // at midnight. There is no end time.
                    DateTime localTime = obj.ObjectTime;
                    DateTime date = localTime.ToUniversalTime();
                    return new DateTime(date.Year, obj.ObjectTime.ToUniversalTime().Month, obj.ObjectTime.ToUniversalTime().Day, 0, 0, 0);
                default:
                    break;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Parses the description field of a ILBContextCalendar to get the end time of event
        /// </summary>
        /// <param name="cntxCal">The ILBContextCalendar to be parsed</param>
        /// <returns>parsed description</returns>
        protected DateTime GetCalendarEndTime(ILBObject obj, ILBContextCalendar cntxCal)
        {
            if (cntxCal == null || cntxCal.Description == null)
                return DateTime.MinValue;

            string txtEvent = cntxCal.Description;

            string[] calendarEntries = txtEvent.Split(new char[] { ',' });
            switch (cntxCal.EntryType)
            {
                case (int)ELBContextCalendarTypes.LBCalendarType_CalendarEvent:
                case (int)ELBContextCalendarTypes.LBCalendarType_Task:
                    // first token is the country. From this point onwards
                    // the list may contain only location or Date or Time
                    for (int i = 0; i < calendarEntries.Length; i++)
                    {
                        System.DateTime[] dates = ParseDates(calendarEntries[i]);
                        if (dates != null && dates.Length > 0)
                        {
                            DateTime retval;
                            // An entry with two dates, such as "2006-3-14 - 2006-3-16", ends on
                            // the second date. A single date is used for both start and end.
                            if (dates.Length > 1)
                                retval = dates[1];
                            else
                                retval = dates[0];

                            for (int j = i + 1; j < calendarEntries.Length; j++)
                            {
                                System.DateTime[] times = ParseTimes(calendarEntries[j]);
                                // A time is applied only when a token holds two times, such as
                                // "10:00-11:30", and the second one is used. A token with one time
                                // leaves the end time at midnight.
                                if (times != null && times.Length > 1)
                                {
                                    // this could be the second occurance of time, discard it
                                    retval = new DateTime(retval.Year, retval.Month, retval.Day, times[1].Hour, times[1].Minute, times[1].Second);
                                }
                            }
                            return retval;
                        }
                    }
                    break;
                case (int)ELBContextCalendarTypes.LBCalendarType_Anniversary:
                    return DateTime.MinValue;
                default:
                    break;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// ParseDates(string strDates)
        /// </summary>
        /// <param name="strDates"></param>
        /// <returns></returns>
        protected DateTime[] ParseDates(string strDates)
        {
            // Dates must be four digits, a dash, then one or two digits twice. A date written in
            // another order never matches.
            Regex r = new Regex(@"\d{4}-\d{1,2}-\d{1,2}",
              RegexOptions.Compiled |
                RegexOptions.IgnorePatternWhitespace |
                RegexOptions.IgnoreCase);
            return ParseDateTimes(r, strDates);
        }

        /// <summary>
        /// ParseTimes(string strTimes)
        /// </summary>
        /// <param name="strTimes"></param>
        /// <returns></returns>
        protected DateTime[] ParseTimes(string strTimes)
        {
            Regex r = new Regex(@"\d{1,2}:\d{1,2}",
              RegexOptions.Compiled |
                RegexOptions.IgnorePatternWhitespace |
                RegexOptions.IgnoreCase);
            return ParseDateTimes(r, strTimes);
        }

        /// <summary>
        /// ParseDateTimes(Regex regEx, string datetimes)
        /// </summary>
        /// <param name="regEx"></param>
        /// <param name="datetimes"></param>
        /// <returns></returns>
        protected DateTime[] ParseDateTimes(Regex regEx, string datetimes)
        {
            MatchCollection mc = regEx.Matches(datetimes);
            // Matches never returns null, so the result is an empty array when nothing matches,
            // not null. Callers check the length.
            if (mc != null)
            {
                DateTime[] retDates = new DateTime[mc.Count];
                for (int i = 0; i < mc.Count; i++)
                {
                    DateTime dt;
                    // A match that is not a real date, such as "2006-13-45", fails TryParse and is
                    // stored as DateTime.MinValue. It still counts as a found date.
                    DateTime.TryParse(mc[i].Value, out dt);
                    retDates[i] = dt;
                }

                return retDates;
            }
            return null;
        }

        /// <summary>
        /// Parses the description field of a ILBContextCalendar to get the location of event
        /// </summary>
        /// <param name="cntxCal">The ILBContextCalendar to be parsed</param>
        /// <returns>parsed description</returns>
        protected string GetCalendarLocation(ILBContextCalendar cntxCal)
        {
            if (cntxCal != null && cntxCal.EntryType == (int)ELBContextCalendarTypes.LBCalendarType_CalendarEvent)
            {
                string txtEvent = cntxCal.Description;
                // first token is the location for event type calendar entries
                // so ignore entries that begin with a date
                string[] chtokens = txtEvent.Split(new char[] { ',' });
                if (chtokens.Length >= 2)
                {
                    System.DateTime dttest;
                    System.DateTime.TryParse(chtokens[0], out dttest);
                    if (dttest == DateTime.MinValue)
                        return chtokens[1];
                }
            }
            return "";
        }

        /// <summary>
        /// Converts the ILBObject's location to a set of Datastore items to represent the location
        /// </summary>
        /// <param name="eOutput">The output that contains datastore item which correspond to ILBObject's locations</param>
        /// <param name="csItem">The Datastore item in context</param>
        /// <param name="obj">The lifeblog object in context</param>
        protected IMEnum SetLocations(IMItem item, ILBObject lbObj)
        {
            IMEnum eOutput = new MEnumClass();
            // LBPlace - only one location allowed do not loop here

            ILBPlace lbLocation = (ILBPlace)lbObj.Place;
            if (lbLocation != null)
            {
                IMItem mdsLocation;

                // Places are deduplicated by the key built from their cell and network fields. Two
                // places with the same fields share one LocationContext, within this run and
                // against existing ones.
                string key = MakeLocationContextIdentifier(lbLocation);
                if (!m_placeMap.ContainsKey(key))
                {
                    mdsLocation = new MItemClass();

                    mdsLocation.GUID = "{" + System.Guid.NewGuid().ToString() + "}";
                    mdsLocation.SchemaType = "LocationContext";

                    mdsLocation.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = MDSConstants.MIMETYPE_LOCATIONCONTEXT;

                    mdsLocation.Properties["CellID", MDSConstants.NS_DATASTORE_MDE] = lbLocation.CellID;
                    mdsLocation.Properties["CellName", MDSConstants.NS_DATASTORE_MDE] = lbLocation.CellName;
                    mdsLocation.Properties["Country", MDSConstants.NS_DATASTORE_MDE] = lbLocation.Country;
                    mdsLocation.Properties["LocationAreaCode", MDSConstants.NS_DATASTORE_MDE] = lbLocation.LAC;
                    mdsLocation.Properties["CountryCode", MDSConstants.NS_DATASTORE_MDE] = lbLocation.MCC;
                    mdsLocation.Properties["NetworkCode", MDSConstants.NS_DATASTORE_MDE] = lbLocation.MNC;

                    eOutput.Add(mdsLocation, Missing.Value);

                    m_placeMap.Add(key, mdsLocation);
                }
                else
                {
                    mdsLocation = m_placeMap[key];
                }

                // add the link as well
                IMItem linkItem = MDataStoreUtils.CreateLink(item, mdsLocation, "related", MDSConstants.ENPDatastoreLinkTypes.Dependent);
                eOutput.Add(linkItem, Missing.Value);
            }

            return eOutput;
        }

        /// <summary>
        /// Converts and sets NokiaPhotos specific properties
        /// </summary>
        /// <param name="item">IMItem to which the properties need to be set</param>
        /// <param name="obj">The lifeblog object to be converted</param>
        protected void SetNokiaPhotosProperties(IMItem item, ILBObject lbObj)
        {
            // For messages and blog entries this runs after their own setters. For text notes it
            // runs after the text is read. It sets the Favorite flag, which SetItemAlbums may set
            // to true later.
            item.Properties["Favorite", MDSConstants.NS_DATASTORE_NP] = lbObj.IsFavorite;
            // Timezone and rotation fall back to 0 when the helper check rejects the value.
            item.Properties["Timezone", MDSConstants.NS_DATASTORE_NP] = (MDataStoreUtils.IsValidLong(lbObj.Timezone) ? lbObj.Timezone : 0);
            item.Properties["AntiClockwiseRotationSteps", MDSConstants.NS_DATASTORE_NP] = (MDataStoreUtils.IsValidLong(lbObj.Rotation) ? lbObj.Rotation : 0);
            item.Properties["TempItem", MDSConstants.NS_DATASTORE_NP] = false;
        }

        /// <summary>
        /// Converts the ILBObject's sender or recipients to Datastore Item (Contacts). 
        /// </summary>
        /// <param name="eOutput">The output that contains datastore item which correspond to ILBObject's sender or recipients</param>
        /// <param name="item">The Datastore item in context</param>
        /// <param name="obj">The lifeblog object in context</param>
        protected IMEnum SetContacts(IMItem item, ILBObject lbObj)
        {
            IMEnum eRes = new MEnumClass();
            if (lbObj.LBSubTypeID == (int)LBEnumLib.ELBObjectSubtype.LBObjectSubtype_Recvd)
            {
                IMItem contactItem = CreateContact((ILBContact)lbObj.Sender, eRes);
                if (contactItem != null)
                {
                    IMItem link = MDataStoreUtils.CreateLink(item, contactItem, MDSConstants.LINKTYPE_SENDER, MDSConstants.ENPDatastoreLinkTypes.Dependent);
                    eRes.Add(link, Missing.Value);
                }
            }
            else
            {
                ILBObjectEnum lbContacts = (ILBObjectEnum)lbObj.Recipients;
                // The count comes from RecipientCount and not from the enumeration. Recipients is
                // assumed to be non-null and to hold at least that many entries.
                for (int i = 0; i < lbObj.RecipientCount; ++i)
                {
                    IMItem contactItem = CreateContact((ILBContact)lbContacts.GetAt(i), eRes);
                    if (contactItem != null)
                    {
                        IMItem link = MDataStoreUtils.CreateLink(item, contactItem, MDSConstants.LINKTYPE_RECIPIENT, MDSConstants.ENPDatastoreLinkTypes.Dependent);
                        eRes.Add(link, Missing.Value);
                    }
                }
            }
            return eRes;
        }

        protected IMItem CreateContact(ILBContact con, IMEnum eRes)
        {
            IMItem eReturn = null;
            if (con != null)
            {
                // can create new sender contact as this wont have any underlying
                // metadata
                string key = MakeContactIdentifier(con);
                if (!m_contactMap.ContainsKey(key))
                {
                    eReturn = new MItemClass();

                    eReturn.GUID = "{" + System.Guid.NewGuid() + "}";
                    eReturn.SchemaType = "ContactContext";

                    eReturn.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE] = MDSConstants.MIMETYPE_CONTACT;
                    eReturn.Properties["Company", MDSConstants.NS_DATASTORE_MDE] = con.Company;
                    eReturn.Properties["EmailAddress", MDSConstants.NS_DATASTORE_MDE] = con.Email;
                    eReturn.Properties["JobTitle", MDSConstants.NS_DATASTORE_MDE] = con.JobTitle;
                    eReturn.Properties["Title", MDSConstants.NS_DATASTORE_MDE] = con.Name;
                    eReturn.Properties["Number", MDSConstants.NS_DATASTORE_MDE] = con.Number;

                    eRes.Add(eReturn, Missing.Value);
                    m_contactMap.Add(key, eReturn);
                }
                else
                {
                    eReturn = m_contactMap[key];
                }
            }
            return eReturn;
        }

        /// <summary>
        /// Converts and sets blogEntry specific properties
        /// </summary>
        /// <param name="item">IMItem to which the properties need to be set</param>
        /// <param name="obj">The lifeblog object to be converted</param>
        protected void SetBlogEntryProperties(IMItem item, ILBObject lbObj)
        {
            // read URL, content and title from bpf
            LegacyManagedLib.CPcBpfReader bpfDoc = new LegacyManagedLib.CPcBpfReader();
            bpfDoc.Open(lbObj.FullPath);

            string strURI = "";
            bpfDoc.GetPostURI(ref strURI);

            item.Properties["Permalink", MDSConstants.NS_DATASTORE_NP] = strURI;

            string bodyHtml = "";
            bpfDoc.GetBodyHtml(ref bodyHtml);

            // If there is no HTML body, the plain text body is used instead.
            if (bodyHtml.Length <= 0)
                bpfDoc.GetBodyText(ref bodyHtml);

            item.Properties["Body", MDSConstants.NS_DATASTORE_NP] = bodyHtml;

            string strTitle = "";
            bpfDoc.GetPostTitle(ref strTitle);

            // The title from the blog post file replaces the Title set from the object's name.
            item.Properties["Title", MDSConstants.NS_DATASTORE_MDE] = strTitle;
        }

        protected string MakeContactIdentifier(IMItem item)
        {
            if (item != null)
            {
                // make an identifier out of the Name, Number, Email
                string[] strs = new string[3];
                strs[0] = GetStringProperty(item, "Title", MDSConstants.NS_DATASTORE_MDE);
                strs[1] = GetStringProperty(item, "Number", MDSConstants.NS_DATASTORE_MDE);
                strs[2] = GetStringProperty(item, "EmailAddress", MDSConstants.NS_DATASTORE_MDE);

                return MakeContactIdentifier(strs);

            }
            return "";
        }

        protected string MakeContactIdentifier(ILBContact obj)
        {
            if (obj != null)
            {
                // make an identifier for the object
                string[] strs = new string[3];
                strs[0] = obj.Name;
                strs[1] = obj.Number;
                strs[2] = obj.Email;

                return MakeContactIdentifier(strs);
            }
            return "";
        }

        /// <summary>
        /// The key is each part followed by a colon. For example, "Ann", "123" and null give
        /// "Ann:123::". The key built from a store item and the key built from a source contact
        /// have the same shape.
        /// </summary>
        protected string MakeContactIdentifier(params string[] strs)
        {
            StringBuilder strID = new StringBuilder();
            foreach (string str in strs)
            {
                strID.Append(str);
                strID.Append(':');
            }
            return strID.ToString();
        }

        protected string MakeLocationContextIdentifier(IMItem item)
        {
            string strID = "";
            // Only properties that are present and pass the same checks as in the ILBPlace builder
            // add a part. The key built here from a stored item must match the one built from an
            // ILBPlace, so the order and separators of the two builders must stay the same.
            if (item.Properties.KeyExists("CellID", MDSConstants.NS_DATASTORE_MDE) && MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "CellID", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetIntProperty(item, "CellID", MDSConstants.NS_DATASTORE_MDE) + "_");
            if (!String.IsNullOrEmpty(MDataStoreUtils.GetStringProperty(item, "CellName", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetStringProperty(item, "CellName", MDSConstants.NS_DATASTORE_MDE) + "_");
            if (!String.IsNullOrEmpty(MDataStoreUtils.GetStringProperty(item, "Country", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetStringProperty(item, "Country", MDSConstants.NS_DATASTORE_MDE) + "_");
            if (item.Properties.KeyExists("LocationAreaCode", MDSConstants.NS_DATASTORE_MDE) && MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "LocationAreaCode", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetIntProperty(item, "LocationAreaCode", MDSConstants.NS_DATASTORE_MDE) + "_");
            if (item.Properties.KeyExists("CountryCode", MDSConstants.NS_DATASTORE_MDE) && MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "CountryCode", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetIntProperty(item, "CountryCode", MDSConstants.NS_DATASTORE_MDE) + "_");
            if (item.Properties.KeyExists("NetworkCode", MDSConstants.NS_DATASTORE_MDE) && MDataStoreUtils.IsValidLong(MDataStoreUtils.GetIntProperty(item, "NetworkCode", MDSConstants.NS_DATASTORE_MDE)))
                strID += (MDataStoreUtils.GetIntProperty(item, "NetworkCode", MDSConstants.NS_DATASTORE_MDE) + "_");
            return strID;
        }

        /// <summary>
        /// Parts are skipped when the helper rejects them or the strings are empty. A place with
        /// none of them gives "", so all such places share one key.
        /// </summary>
        protected string MakeLocationContextIdentifier(ILBPlace place)
        {
            string strID = "";
            if (place != null)
            {
                if (MDataStoreUtils.IsValidLong(place.CellID))
                    strID += (place.CellID + "_");

                if (place.CellName != null && place.CellName.Length > 0)
                    strID += (place.CellName + "_");

                if (place.Country != null && place.Country.Length > 0)
                    strID += (place.Country + "_");

                if (MDataStoreUtils.IsValidLong(place.LAC))
                    strID += (place.LAC + "_");

                if (MDataStoreUtils.IsValidLong(place.MCC))
                    strID += (place.MCC + "_");

                if (MDataStoreUtils.IsValidLong(place.MNC))
                    strID += (place.MNC + "_");
            }
            return strID;
        }

        protected string MakeLocationTagIdentifier(ILBObjectKeyword kw)
        {
            if (kw != null)
            {
                string strID = kw.Keyword.Trim();
                // The keyword is followed by the numeric tag type. For example, "Paris" with type
                // 8 gives "Paris" plus the AutoLocation value. The other overload rebuilds this key
                // from Title and Type.
                strID += (int)(kw.KeywordType == 8 ? MDSConstants.ENPLocationTagTypes.AutoLocation : MDSConstants.ENPLocationTagTypes.Normal);
                return strID;
            }
            return "";
        }

        protected string MakeLocationTagIdentifier(IMItem item)
        {
            string strID = "";
            if (item != null)
            {
                if (item.Properties.KeyExists("Title", MDSConstants.NS_DATASTORE_MDE))
                    strID += item.Properties["Title", MDSConstants.NS_DATASTORE_MDE];

                // "type" is not mandatory in datastore currently. So use it only when exists
                if (item.Properties.KeyExists("Type", MDSConstants.NS_DATASTORE_NP))
                    strID += item.Properties["Type", MDSConstants.NS_DATASTORE_NP];
            }

            return strID;
        }

        protected IMItem CreateLocationTag(string kw, ILBPlace place, MDSConstants.ENPLocationTagTypes type)
        {
            if (place != null)
            {
                string cellName = place.CellName != null ? place.CellName : "";
                string country = place.Country != null ? place.Country : "";
                return MDataStoreUtils.CreateLocationTag(kw,type, place.CellID, cellName, country,place.LAC, place.MCC, place.MNC);
            }
            else
                return MDataStoreUtils.CreateLocationTag(kw, type, 0, "", "", 0, 0, 0);
        }

        private IMEnum CreateLinkToLifeblogAlbum(IMItem item)
        {
            if (item != null)
            {
                if (item.Properties.KeyExists("CreationDate", MDSConstants.NS_DATASTORE_MDE))
                {
                    string mimetype = "";
                    if (item.Properties.KeyExists("ItemType", MDSConstants.NS_DATASTORE_MDE))
                    {
                        mimetype = (string)item.Properties["ItemType", MDSConstants.NS_DATASTORE_MDE];
                    }
                    IMEnum res = new MEnumClass();

                    DateTime date = (DateTime)item.Properties["CreationDate", MDSConstants.NS_DATASTORE_MDE];
                    // The yearly album is created on first use, even when the item is not linked
                    // to it below. For example, a 2006 audio item still creates the album for
                    // 2006.
                    if (!m_LifeblogAlbumMap.ContainsKey(date.Year))
                    {
                        string strName = GetLocalizedStr( "IDS_LIFEBLOG" ) + " " + date.Year;
                        IMItem lifebloglbAlbum = MDataStoreUtils.CreateAlbum(strName);
                        res.Add(lifebloglbAlbum, Missing.Value);
                        m_LifeblogAlbumMap.Add(date.Year, lifebloglbAlbum);
                    }

                    // Only JPEG, 3GPP and MP4 items are put in the yearly albums. The ItemType
                    // compared here is the value set by SetItemProperties, or the value stored on
                    // an existing item.
                    if (mimetype == MDSConstants.MIMETYPE_3GPP ||
                        mimetype == MDSConstants.MIMETYPE_JPEG ||
                        mimetype == MDSConstants.MIMETYPE_MP4) // "video/mp4"
                    {
                        IMItem itemLink = MDataStoreUtils.AddItemToAlbum(item.GUID, m_LifeblogAlbumMap[date.Year].GUID);
                        res.Add(itemLink, Missing.Value);
                    }

                    return res;
                }
            }
            return null;
        }

        private string GetStringProperty(IMItem item, string prop, string ns)
        {
            if (item.Properties.KeyExists(prop, ns))
                return (string)item.Properties[prop, ns];
            else
                return "";
        }

        /// <summary>
        /// text notes of files smaller than 1024 should be converted to MDS items
        /// </summary>
        /// <param name="lbObj"></param>
        /// <returns></returns>
        private bool TextNoteCheck(ILBObject lbObj)
        {
            if (lbObj.ObjectMimeType == LB2MDSConverter.LBMIMETYPE_TEXT)
            {
                System.IO.FileInfo note = new System.IO.FileInfo(lbObj.FullPath);
                // Notes larger than 1024 bytes are rejected and recorded as failed. A note of
                // exactly 1024 bytes is accepted.
                if (note.Length > LB2MDSConverter.MAX_TEXT_NOTE_SIZE)
                    return false;
            }
            return true;
        }
    }
}
