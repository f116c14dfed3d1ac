/*
 * Static helpers that build MDS items in memory: links, tags, location tags and albums. Each is
 * returned unsaved for the caller to add to a store. The exception is CreateSystemAlbums, which
 * queries the store itself and adds or updates the two fixed albums. ItemExists runs the GUID
 * lookup that CreateSystemAlbums relies on. The remaining helpers read typed property values, make
 * braced GUIDs and test values against the sentinels in MDSConstants.
 */
using System;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;

using Nokia.LBDBConv;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// Contains static helper classes for working with
    /// MDS datastore
    /// </summary>
    public class MDataStoreUtils
    {
        /// <summary>
        /// Private, so the helpers are used only through the class name.
        /// </summary>
        private MDataStoreUtils()
        {
        }

        /// <summary>
        /// Creates a "Link" type M-item from two M-items. Unless changed,
        /// the "Relation" property will have value "related".
        /// </summary>
        /// <param name="fromGUID">from item's GUID property value</param>
        /// <param name="toGUID">to item's GUID property value</param>
        /// <returns>a new Link type m-item</returns>
        public static IMItem CreateLink(string fromGUID, string toGUID)
        {
            // Example: CreateLink(a, b) yields From=a, To=b, Relation related and LinkType 0
            // (Normal).
            return CreateLink(fromGUID, toGUID, MDSConstants.M_LINK_RELATION_RELATED);
        }

        /// <summary>
        /// Creates a "Link" type M-item from two M-items.
        /// </summary>
        /// <param name="fromGUID">from item's GUID property value</param>
        /// <param name="toGUID">to item's GUID property value</param>
        /// <returns>a new Link type m-item</returns>
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation)
        {
            return CreateLink(fromGUID, toGUID, relation, MDSConstants.ENPDatastoreLinkTypes.Normal);
        }


        /// <summary>
        /// Creates a "Link" type M-item with the given relation and link type.
        /// </summary>
        public static IMItem CreateLink(string fromGUID, string toGUID, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            // GUIDs are copied in as given, with no check that either item exists, and the link is
            // returned without being added to any store.
            IMItem link = new MItemClass();

            link.SchemaType = MDSConstants.M_LINK;
            link.Properties.Add(fromGUID, MDSConstants.M_LINK_FROM, MDSConstants.M_MDE_NS);
            link.Properties.Add(toGUID, MDSConstants.M_LINK_TO, MDSConstants.M_MDE_NS);
            link.Properties.Add(relation, MDSConstants.M_LINK_RELATION, MDSConstants.M_MDE_NS);
            // The enum is stored as an int, so this key holds 0 or 1.
            link.Properties.Add((int)type, MDSConstants.M_LINK_LINKTYPE, MDSConstants.M_MDE_NS);

            return link;
        }

        /// <summary>
        /// Creates a "Link" type M-item between two M-items with the given relation and link type.
        /// </summary>
        public static IMItem CreateLink(IMItem from, IMItem to, string relation, MDSConstants.ENPDatastoreLinkTypes type)
        {
            // Only the two GUIDs are taken from the items; a null item throws before any link is
            // built.
            return CreateLink(from.GUID, to.GUID, relation, type);
        }

        public static IMItem CreateTag(IMDataStore DataStore, String strTag)
        {
            // A null name returns null without touching the store, while an empty name still
            // yields a tag.
            if (strTag != null)
            {
                IMItem tagItem = new MItemClass();
                tagItem.SchemaType = MDSConstants.M_TAG;
                // Braces wrap Guid.ToString(), the same form NewGUID produces.
                tagItem.GUID = "{" + Guid.NewGuid() + "}";
                tagItem.Properties[MDSConstants.M_ITEM_TITLE, MDSConstants.M_MDE_NS] = strTag;
                tagItem.Properties[MDSConstants.M_ITEM_ITEMTYPE, MDSConstants.M_MDE_NS] = MDSConstants.M_TAG_MIMETYPE;
                return tagItem;
            }
            return null;
        }

        public static IMItem CreateLocationTag(String strLocation, MDSConstants.ENPLocationTagTypes type, 
        									   Int32 nCellID, String cellname, String country, 
                                               Int32 lac, Int32 mcc, Int32 mnc)
        {
            IMItem tagItem = new MItemClass();
            tagItem.SchemaType = MDSConstants.NP_LOCATIONTAG;
            tagItem.GUID = "{" + Guid.NewGuid() + "}";
            tagItem.Properties[MDSConstants.M_ITEM_TITLE, MDSConstants.M_MDE_NS] = strLocation;
            // Type is stored as its int value. For Normal (1), only Title, Type and ItemType are
            // set and the cell arguments are ignored. AutoLocation (2) also stores cell ID, cell
            // name, country and the three codes.
            tagItem.Properties[MDSConstants.NP_LOCATIONTAG_TYPE, MDSConstants.NP_NOKIAPHOTOS_NS] = Convert.ToInt32(type);
            if (type == MDSConstants.ENPLocationTagTypes.AutoLocation)
            {
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_CELLID, MDSConstants.NP_NOKIAPHOTOS_NS] = nCellID;
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_CELLNAME, MDSConstants.NP_NOKIAPHOTOS_NS] = cellname;
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_COUNTRY, MDSConstants.NP_NOKIAPHOTOS_NS] = country;
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_LOCATIONAREACODE, MDSConstants.NP_NOKIAPHOTOS_NS] = lac;
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_COUNTRYCODE, MDSConstants.NP_NOKIAPHOTOS_NS] = mcc;
                tagItem.Properties[MDSConstants.NP_LOCATIONTAG_NETWORKCODE, MDSConstants.NP_NOKIAPHOTOS_NS] = mnc;
            }
            tagItem.Properties[MDSConstants.M_ITEM_ITEMTYPE, MDSConstants.M_MDE_NS] = MDSConstants.NP_LOCATIONTAG_MIMETYPE;
            return tagItem;
        }

        public static IMItem CreateAlbum(String strName, String strGUID)
        {
            IMItem albumItem = new MItemClass();
            // The GUID is used unchanged, which lets CreateSystemAlbums give the system albums
            // their fixed GUIDs; no album type is set here.
            albumItem.GUID = strGUID;
            albumItem.SchemaType = MDSConstants.M_ALBUM;
            albumItem.Properties[MDSConstants.M_ITEM_ITEMTYPE, MDSConstants.M_MDE_NS] = MDSConstants.M_ALBUM_MIMETYPE;
            albumItem.Properties[MDSConstants.M_ITEM_TITLE, MDSConstants.M_MDE_NS] = strName;
            return albumItem;
        }

        public static IMItem CreateAlbum(String strName)
        {
            return CreateAlbum(strName, MDataStoreUtils.NewGUID());
        }

        /// <summary>
        /// Creates the Favourites and Latest images and videos albums, or sets their
        /// album type if it is missing.
        /// </summary>
        /// <param name="DataStore"></param>
        public static void CreateSystemAlbums(IMDataStore DataStore)
        {
            // Both albums follow the same path. A missing album is added together with its type.
            // An existing one is fetched and given a type only when that key is absent, so an
            // existing type is never overwritten.
            if (!MDataStoreUtils.ItemExists(MDSConstants.NP_FAVOURITES_GUID, DataStore))
            {
                IMItem favouritesAlbum = MDataStoreUtils.CreateAlbum("Favourites", MDSConstants.NP_FAVOURITES_GUID);
                favouritesAlbum.Properties[MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS] = EMAlbumType.EMFreeUserAlbum;
                DataStore.Add(favouritesAlbum, 0);
            }
            else
            {
                // Existence check and fetch are separate queries; if the fetch comes back empty,
                // nothing is changed.
                IMEnum itemEnum = DataStore.Get("Item*", "Item.GUID = \"" + MDSConstants.NP_FAVOURITES_GUID + "\"", 0);
                if (itemEnum.Count > 0)
                {
                    IMItem albumItem = (IMItem)itemEnum[0];
                    albumItem.Changed = false;
                    if (!albumItem.Properties.KeyExists(MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS))
                    {
                        albumItem.Properties[MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS] = (Int64)EMAlbumType.EMFreeUserAlbum;
                        DataStore.Update(albumItem, EMDataStoreUpdateFlags.DataStoreUpdateNoNumbering);
                    }
                }

            }

            if (!MDataStoreUtils.ItemExists(MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID, DataStore))
            {
                IMItem latestImagesAndVideosAlbum = MDataStoreUtils.CreateAlbum("Latest images and videos", MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID);
                latestImagesAndVideosAlbum.Properties[MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS] = EMAlbumType.EMLastImagesAlbum;
                DataStore.Add(latestImagesAndVideosAlbum, 0);
            }
            else
            {
                IMEnum itemEnum = DataStore.Get("Item*", "Item.GUID = \"" + MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID + "\"", 0);
                if (itemEnum.Count > 0)
                {
                    IMItem albumItem = (IMItem)itemEnum[0];
                    albumItem.Changed = false;
                    if (!albumItem.Properties.KeyExists(MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS))
                    {
                        // A Latest album missing its type is given its own type, EMLastImagesAlbum.
                        albumItem.Properties[MDSConstants.M_ALBUM_TYPE, MDSConstants.M_MDE_NS] = (Int64)EMAlbumType.EMLastImagesAlbum;
                        DataStore.Update(albumItem, EMDataStoreUpdateFlags.DataStoreUpdateNoNumbering);
                    }
                }
            }
        }

        public static IMItem AddItemToAlbum(string itemGUID, string albumGUID)
        {
            // The link runs from the album to the item with relation related and is returned
            // unsaved, so the caller adds it.
            IMItem itemInAlbum = CreateLink(albumGUID, itemGUID);
            return itemInAlbum;
        }


        public static bool ItemExists(String strGUID, IMDataStore ds)
        {
            String strQuery = MDSConstants.M_ITEM + "." + MDSConstants.M_ITEM_GUID;
            // Item.GUID serves as both the fetch spec and the condition's left side; the GUID goes
            // through QueryStringEscape before being quoted, giving for example Item.GUID = "{G}".
            // A null result or zero matches yields false.
            IMEnum results = ds.Get(strQuery, strQuery + " = \"" + ((IMDataStoreTools)ds.Tools).QueryStringEscape(strGUID) + "\"", 0);
            if (results != null && results.Count > 0)
                return true;
            return false;
        }


        public static String GetStringProperty(IMItem item, String propName, String ns)
        {
            // Direct cast: a null value gives null, and a non-string value throws
            // InvalidCastException.
            return (String)item.Properties[propName, ns];
        }

        public static Int32 GetIntProperty(IMItem item, String propName, String ns)
        {
            // Convert.ToInt32 turns null into 0 and accepts numeric or numeric-text values,
            // throwing on other text or values outside the Int32 range.
            return Convert.ToInt32(item.Properties[propName, ns]);
        }

        //Creates a new MDS compatible GUID. 
        public static String NewGUID()
        {
            // The result is 38 characters: 32 lowercase hex digits, four hyphens and the two
            // braces.
            return "{" + System.Guid.NewGuid().ToString() + "}";
        }

        public static Boolean IsValidLong(Int64 value)
        {
            // Takes Int64, so wider values pass; -2147483648 and -2147483647 are invalid, while
            // -2147483646 is valid.
            return (value != MDSConstants.LB_INVALID_LONG) && (value != MDSConstants.LB_INVALID_LONG2);
        }

        public static Boolean IsValidDateTime(DateTime value)
        {
            // DateTime.CompareTo returns 0 only for the same tick count, so only exactly OLE date
            // 0 counts as invalid.
            return (MDSConstants.LB_INVALID_DATETIME.CompareTo(value) != 0);
        }
    }
}
