using System.Collections.Generic;
using Nokia.MPlatform.MItems;

namespace Nokia.LBDBConv
{
    /// <summary>
    /// Filters to be implemented in Extensionless Keyword Managers
    /// </summary>
    public interface INPTypeFilterable
    {
        /// <summary>
        /// Items' types on this list will not be added to Categories. ie. Same item types are not wanted to be browsible.
        /// 0 value can be passed to exclude items that doesnt have item type.
        /// </summary>
        List<int> ExcludeTypes { get; set; }
    }
}
