/*
 * Names the schema types, property keys, namespaces and item-type strings for the MDS datastore,
 * so items are built and queried with matching spellings. Each property key goes together with a
 * namespace constant: MDataStoreUtils pairs Item and Link keys with M_MDE_NS and location-tag keys
 * with NP_NOKIAPHOTOS_NS. A second block repeats several values under the converter's own names.
 * The last block holds the sentinels that mark missing values read from the old database.
 */
using System;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// Holds only constants, nested enums and one static field, so no instance state exists.
    /// </summary>
    public struct MDSConstants
    {
        #region MDS const
        //Mandatory schema definitions
        public const string M_ITEM = "Item";
        /// <summary>
        /// Keys shared by all item types; the tag and album factories in MDataStoreUtils write
        /// Title and ItemType.
        /// </summary>
        public const string M_ITEM_TITLE = "Title";
        public const string M_ITEM_CREATIONDATE = "CreationDate";
        public const string M_ITEM_IMPORTDATE = "ImportDate";
        public const string M_ITEM_LASTMODIFIEDDATE = "LastModifiedDate";
        public const string M_ITEM_URI = "URI";
        public const string M_ITEM_GUID = "GUID";
        public const string M_ITEM_SIZE = "Size";
        public const string M_ITEM_ITEMTYPE = "ItemType";
        /// <summary>
        /// Schema type of a relation item; CreateLink fills the four keys below from two GUIDs, a
        /// relation string and an ENPDatastoreLinkTypes value.
        /// </summary>
        public const string M_LINK = "Link";
        public const string M_LINK_FROM = "FromGUID";
        public const string M_LINK_TO = "ToGUID";
        public const string M_LINK_RELATION = "Relation";
        public const string M_LINK_LINKTYPE = "LinkType";
        /// <summary>
        /// Stored as its int value in LinkType, so Normal is 0 and Dependent 1; reordering the
        /// members changes what gets stored.
        /// </summary>
        public enum ENPDatastoreLinkTypes
        {
            Normal,
            Dependent
        }
        /// <summary>
        /// Values for the Relation key; the shortest CreateLink overloads default to related.
        /// </summary>
        public const string M_LINK_RELATION_RELATED = "related";
        public const string M_LINK_RELATION_SENDER = "sender";
        public const string M_LINK_RELATION_RECIPIENT = "recipient";

        /// <summary>
        /// Keys for media and file items, followed by the three media schema types.
        /// </summary>
        public const string M_MEDIAITEM_HEIGHT = "Height";
        public const string M_MEDIAITEM_WIDTH = "Width";
        public const string M_MEDIAITEM_DURATION = "Duration";
        public const string M_MEDIAITEM_ACCESSCOUNT = "AccessCount";
        public const string M_FILE_HASH = "HashMD5";
        public const string M_FILE_FOLDERPATH = "FolderPath";
        public const string M_IMAGE = "Image";
        public const string M_AUDIO = "Audio";
        public const string M_VIDEO = "Video";


        /// <summary>
        /// The location, calendar and contact groups each give a schema type, its property keys,
        /// and last the string that goes into ItemType.
        /// </summary>
        public const string M_LOCATION = "LocationContext";
        public const string M_LOCATION_COUNTRY = "Country";
        public const string M_LOCATION_CELLID = "CellID";
        public const string M_LOCATION_CELLNAME = "CellName";
        public const string M_LOCATION_COUNTRYCODE = "CountryCode";
        public const string M_LOCATION_NETWORKCODE = "NetworkCode";
        public const string M_LOCATION_LOCATIONAREACODE = "LocationAreaCode";
        public const string M_LOCATION_MIMETYPE = "application/vnd.nokia.mde.locationcontext";

        public const string M_CALENDAR = "CalendarContext";
        public const string M_CALENDAR_CALENDARTYPE = "CalendarType";
        public const string M_CALENDAR_STARTTIME = "StartTime";
        public const string M_CALENDAR_ENDTIME = "EndTime";
        public const string M_CALENDAR_MIMETYPE = "application/vnd.nokia.mde.calendarcontext";
        
        public const string M_CONTACT = "ContactContext";
        public const string M_CONTACTCONTEXT_NUMBER = "Number";
        public const string M_CONTACTCONTEXT_EMAILADDRESS = "EmailAddress";
        public const string M_CONTACTCONTEXT_COMPANY = "Company";
        public const string M_CONTACTCONTEXT_JOBTITLE = "JobTitle";
        public const string M_CONTACTCONTEXT_MIMETYPE = "application/vnd.nokia.mde.contactcontext";

        /// <summary>
        /// SMS and MMS share the Message schema type and differ only in their item-type strings.
        /// </summary>
        public const string M_MESSAGE = "Message";
        public const string M_MESSAGE_RECEIVED = "Received";
        public const string M_MESSAGE_MESSAGETEXT = "MessageText";
        public const string M_MESSAGE_SMS_MIMETYPE = "application/vnd.nokia.mde.sms";
        public const string M_MESSAGE_MMS_MIMETYPE = "application/vnd.nokia.mde.mms";

        /// <summary>
        /// CreateTag writes these two for ordinary text tags.
        /// </summary>
        public const string M_TAG = "Tag";
        public const string M_TAG_MIMETYPE = "application/vnd.nokia.mde.tag";

        /// <summary>
        /// The Type key takes an EMAlbumType value, as CreateSystemAlbums writes it.
        /// </summary>
        public const string M_ALBUM = "Album";
        public const string M_ALBUM_TYPE = "Type";
        public const string M_ALBUM_MIMETYPE = "application/vnd.nokia.mde.album";


        //Nokia Photos schema namespace
        public const string NP_TEXTNOTE = "TextNote";
        /// <summary>
        /// Keys of the NP_ groups live under NP_NOKIAPHOTOS_NS rather than M_MDE_NS, as
        /// CreateLocationTag shows for the location-tag keys.
        /// </summary>
        public const string NP_TEXTNOTE_TEXT = "Text";
        public const string NP_TEXTNOTE_MIMETYPE = "text/plain";

        public const string NP_BLOGENTRY = "BlogEntry";
        public const string NP_BLOGENTRY_PERMALINK = "Permalink";
        public const string NP_BLOGENTRY_BODY = "Body";

        public const string NP_NPITEM = "NokiaPhotosItem";
        public const string NP_NPITEM_FAVOURITE = "Favorite";
        public const string NP_NPITEM_TIMEZONE = "Timezone";
        public const string NP_NPITEM_ANTICLOCKWISEROTATIONSTEPS = "AntiClockwiseRotationSteps";
        public const string NP_NPITEM_TEMPITEM = "TempItem";//NoNokiaPhotosItem property

        /// <summary>
        /// The cell, country and code keys of this group are filled only for AutoLocation tags.
        /// </summary>
        public const string NP_LOCATIONTAG = "LocationTag";
        public const string NP_LOCATIONTAG_CELLID = "CellID";
        public const string NP_LOCATIONTAG_COUNTRY = "Country";
        public const string NP_LOCATIONTAG_CELLNAME = "CellName";
        public const string NP_LOCATIONTAG_COUNTRYCODE = "CountryCode";
        public const string NP_LOCATIONTAG_NETWORKCODE = "NetworkCode";
        public const string NP_LOCATIONTAG_LOCATIONAREACODE = "LocationAreaCode";
        public const string NP_LOCATIONTAG_TYPE = "Type";
        /// <summary>
        /// Values start at 1 and CreateLocationTag stores them via Convert.ToInt32, so Normal is
        /// stored as 1 and AutoLocation as 2.
        /// </summary>
        public enum ENPLocationTagTypes
        {
            Normal = 1,
            AutoLocation = 2
        }
        public const string NP_LOCATIONTAG_MIMETYPE = "application/vnd.nokia.nokiaphotos.locationtag";

        /// <summary>
        /// Namespace identifiers passed as the second index of each property access in
        /// MDataStoreUtils.
        /// </summary>
        public const string M_MDE_NS = "http://sw.nokia.com/MdE";
        public const string M_DATASTORE_NS = "http://www.nokia.com/Me2e/ns/datastore";
        public const string NP_NOKIAPHOTOS_NS = "http://www.nokia.com/nokiaphotos/ns/nokiaphotos";

        //System Album GUIDs
        public const string NP_FAVOURITES_GUID = "{11414624-BEA4-48a8-B77A-A804B18736F3}";
        /// <summary>
        /// Fixed braced GUIDs let CreateSystemAlbums find the same two albums again on later runs
        /// instead of adding new ones.
        /// </summary>
        public const string NP_LATEST_IMAGES_AND_VIDEOS_GUID = "{110CBE99-AC70-475c-A589-13A123F2AEE9}";

        //Names that the converter uses for the values above
        public const string NS_DATASTORE_MDE = M_MDE_NS;
        /// <summary>
        /// These aliases evaluate to the same strings as the constants they name, so a change to a
        /// source constant carries over.
        /// </summary>
        public const string NS_DATASTORE_DS = M_DATASTORE_NS;
        public const string NS_DATASTORE_NP = NP_NOKIAPHOTOS_NS;
        public const string MIMETYPE_TAG = M_TAG_MIMETYPE;
        public const string MIMETYPE_LOCATIONTAG = NP_LOCATIONTAG_MIMETYPE;
        public const string MIMETYPE_SMS = M_MESSAGE_SMS_MIMETYPE;
        public const string MIMETYPE_MMS = M_MESSAGE_MMS_MIMETYPE;
        public const string MIMETYPE_CALENDARCONTEXT = M_CALENDAR_MIMETYPE;
        public const string MIMETYPE_LOCATIONCONTEXT = M_LOCATION_MIMETYPE;
        public const string MIMETYPE_CONTACT = M_CONTACTCONTEXT_MIMETYPE;
        public const string LINKTYPE_RELATED = M_LINK_RELATION_RELATED;
        public const string LINKTYPE_SENDER = M_LINK_RELATION_SENDER;
        public const string LINKTYPE_RECIPIENT = M_LINK_RELATION_RECIPIENT;
        public const string ITEMIDENT_ALBUM_FAVORITE = NP_FAVOURITES_GUID;
        //Item types that go into the yearly albums, and the item type of an object without one
        public const string MIMETYPE_JPEG = "image/jpeg";
        public const string MIMETYPE_3GPP = "video/3gpp";
        public const string MIMETYPE_MP4 = "video/mp4";
        /// <summary>
        /// Item-type string alongside the three media types above; unlike them it is not an alias
        /// of another constant.
        /// </summary>
        public const string MIMETYPE_NPITEM = "application/vnd.nokia.nokiaphotos.nokiaphotositem";
        #endregion

        //Invalid values for items read from LB database
        public const Int32 LB_INVALID_LONG = -2147483647;   //0x80000001
        /// <summary>
        /// Same sentinels as in Constants; IsValidLong rejects both, and this one equals
        /// Int32.MinValue.
        /// </summary>
        public const Int32 LB_INVALID_LONG2 = -2147483647 - 1; //0x80000000
        /// <summary>
        /// OLE Automation date 0; IsValidDateTime treats exactly this value as missing and any
        /// other moment as valid.
        /// </summary>
        public static readonly DateTime LB_INVALID_DATETIME = DateTime.FromOADate(0);
    }
}
