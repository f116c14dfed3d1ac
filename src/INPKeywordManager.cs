using System;
using System.ComponentModel;
using Nokia.MPlatform.MItems;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// Implements a mechanism to expose one or more key concepts
    /// across multiple items from the storage.
    /// The key concepts are:
    /// <list type="bullet">
    /// <item>Categories and</item>
    /// <item>Contact Groups.</item>
    /// </list>
    /// Each keyword manager provides a way to enumerate a subset of
    /// contained or referenced data of an item.
    /// 
    /// For example, photo.Tags contains photo specific tags, whereas Categories
    /// is a valid key concept for all items from the Message Store, hence
    /// it is exposed from the base IMItem interface.
    /// 
    /// This design allows representing the relations between multiple types of
    /// NPI.
    /// 
    /// The specialization of the Keyword Manager is the responsibility of the
    /// NPDataStore plug-in.
    /// </summary>
    public interface INPKeywordManager : INotifyPropertyChanged, INPTypeFilterable
    {
        /// <summary>
        /// This method should be invoked for each new item from the dataStore.
        /// Typically, Data Store Plug-ins from the Nokia Qt platform are capable
        /// to track changes.
        /// </summary>
        void ItemAdded(IMItem item);

        /// <summary>
        /// This method should be invoked for each item updated in the dataStore
        /// </summary>
        void ItemUpdated(IMItem item);

        /// <summary>
        /// This method should be invoked for each item deleted from the dataStore
        /// </summary>
        void ItemDeleted(IMItem item);

        /// <summary>
        /// Adds items and deletes orphan items
        /// </summary>
        void UpdateItems(DateTime itemsNewerThan);
    }
}
