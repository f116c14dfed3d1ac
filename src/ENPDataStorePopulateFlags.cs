using System;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// This enum controls the availability of contextual information during
    /// initial populate of the data store.
    /// If any of the contxt providers (contacts, calendar or geocoding services)
    /// are off line then events or locations might not have proper type information.
    /// </summary>
    [Flags]
    public enum ENPDataStorePopulateFlags
    {
        /// <summary>
        /// The appropriate contact context providers are up and running.
        /// All items that are known as contacts provide contact data for
        /// populate storage.
        /// </summary>
        ContactContext = 0x1,
        /// <summary>
        /// The appropriate calendar context providers are up and running.
        /// </summary>
        CalendarContext = 0x2,
        /// <summary>
        /// The appropriate location context providers are up and running.
        /// Not yet supported.
        /// </summary>
        LocationContext = 0x4,
        /// <summary>
        /// Load the keyword managers with valid tag content.
        /// </summary>
        Tags = 0x8,
        /// <summary>
        /// Populate locations with system and user tags. This flag leads to
        /// additional traffic between data store and QT library when executing
        /// the populate method
        /// </summary>
        LocationTags = 0x10,
        /// <summary>
        /// All sets every bit of the low sixteen, so it also covers flags not defined here; testing
        /// with HasFlag on All is always true.
        /// </summary>
        All = 0xFFFF
    }
}
