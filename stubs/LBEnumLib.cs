// Stand-in for the old database's enumeration library (LBEnumLib): the values that the converter
// compares with the subtype, view type and calendar entry type fields of the database file.
namespace LBEnumLib
{
    public enum ELBObjectSubtype
    {
        LBObjectSubtype_Recvd = 1
    }

    public enum ELBViewTypes
    {
        LBViewTypes_Favourites = 1
    }

    public enum ELBContextCalendarTypes
    {
        LBCalendarType_CalendarEvent = 1,
        LBCalendarType_Task = 2,
        LBCalendarType_Anniversary = 3
    }
}
