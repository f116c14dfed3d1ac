// Stand-in for the old database's domain object library (LBDomainObjectsLib): the objects, their
// keywords, places, contacts, views and calendar entries, as LBDatabaseMapperClass reads them from
// the database file. A field that the file leaves out keeps the old database's invalid value.
using System;
using System.Collections.Generic;

namespace LBDomainObjectsLib
{
    public interface ILBObjectEnum
    {
        int GetCount();
        object GetAt(int index);
    }

    public interface ILBObject
    {
        string LBObjectGUID { get; }
        string FullPath { get; }
        string Pathname { get; }
        string Name { get; }
        string ObjectMimeType { get; }
        string Hash { get; }
        int LBSubTypeID { get; }
        int Size { get; }
        int Width { get; }
        int Height { get; }
        int NumberOfAccesses { get; }
        int Timezone { get; }
        int Rotation { get; }
        bool IsFavorite { get; }
        DateTime ObjectTime { get; }
        DateTime ImportDate { get; }
        DateTime LastModifiedTime { get; }
        DateTime Duration { get; }
        /// <summary>ILBObjectEnum of ILBObjectKeyword, or null when there are none.</summary>
        object Tags { get; }
        /// <summary>ILBObjectEnum of ILBObjectKeyword, or null when there are none.</summary>
        object LocationTags { get; }
        /// <summary>ILBPlace, or null.</summary>
        object Place { get; }
        /// <summary>ILBObjectEnum of ILBView, or null when there are none.</summary>
        object Views { get; }
        /// <summary>ILBObjectEnum of ILBContextCalendar, or null when there are none.</summary>
        object ContextCalendar { get; }
        /// <summary>ILBContact, or null.</summary>
        object Sender { get; }
        /// <summary>ILBObjectEnum of ILBContact, or null when there are none.</summary>
        object Recipients { get; }
        int RecipientCount { get; }
    }

    public interface ILBObjectKeyword
    {
        string Keyword { get; }
        int KeywordType { get; }
    }

    public interface ILBPlace
    {
        Int32 CellID { get; }
        string CellName { get; }
        string Country { get; }
        Int32 LAC { get; }
        Int32 MCC { get; }
        Int32 MNC { get; }
    }

    public interface ILBContact
    {
        string Name { get; }
        string Number { get; }
        string Email { get; }
        string Company { get; }
        string JobTitle { get; }
    }

    public interface ILBView
    {
        int ViewType { get; }
    }

    public interface ILBContextCalendar
    {
        string Description { get; }
        int EntryType { get; }
    }

    /// <summary>
    /// The invalid values of the old database, which a field left out of the file reads as.
    /// </summary>
    internal static class LBInvalid
    {
        public const int Long = -2147483647;
        public static readonly DateTime Date = DateTime.FromOADate(0);
    }

    internal class LBObjectEnumClass : ILBObjectEnum
    {
        internal readonly List<object> Items = new List<object>();

        public int GetCount() { return Items.Count; }
        public object GetAt(int index) { return Items[index]; }
    }

    internal class LBObjectClass : ILBObject
    {
        public string LBObjectGUID { get; set; }
        public string FullPath { get; set; }
        public string Pathname { get; set; }
        public string Name { get; set; }
        public string ObjectMimeType { get; set; }
        public string Hash { get; set; }
        public int LBSubTypeID { get; set; } = LBInvalid.Long;
        public int Size { get; set; } = LBInvalid.Long;
        public int Width { get; set; } = LBInvalid.Long;
        public int Height { get; set; } = LBInvalid.Long;
        public int NumberOfAccesses { get; set; } = LBInvalid.Long;
        public int Timezone { get; set; } = LBInvalid.Long;
        public int Rotation { get; set; } = LBInvalid.Long;
        public bool IsFavorite { get; set; }
        public DateTime ObjectTime { get; set; } = LBInvalid.Date;
        public DateTime ImportDate { get; set; } = LBInvalid.Date;
        public DateTime LastModifiedTime { get; set; } = LBInvalid.Date;
        public DateTime Duration { get; set; } = LBInvalid.Date;
        public object Tags { get; set; }
        public object LocationTags { get; set; }
        public object Place { get; set; }
        public object Views { get; set; }
        public object ContextCalendar { get; set; }
        public object Sender { get; set; }
        public object Recipients { get; set; }
        public int RecipientCount { get; set; }
    }

    internal class LBObjectKeywordClass : ILBObjectKeyword
    {
        public string Keyword { get; set; }
        public int KeywordType { get; set; } = LBInvalid.Long;
    }

    internal class LBPlaceClass : ILBPlace
    {
        public Int32 CellID { get; set; } = LBInvalid.Long;
        public string CellName { get; set; }
        public string Country { get; set; }
        public Int32 LAC { get; set; } = LBInvalid.Long;
        public Int32 MCC { get; set; } = LBInvalid.Long;
        public Int32 MNC { get; set; } = LBInvalid.Long;
    }

    internal class LBContactClass : ILBContact
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string JobTitle { get; set; }
    }

    internal class LBViewClass : ILBView
    {
        public int ViewType { get; set; } = LBInvalid.Long;
    }

    internal class LBContextCalendarClass : ILBContextCalendar
    {
        public string Description { get; set; }
        public int EntryType { get; set; } = LBInvalid.Long;
    }
}
