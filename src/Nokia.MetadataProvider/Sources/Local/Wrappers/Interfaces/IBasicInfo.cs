using System;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// Basic information about an item.
    /// </summary>
    internal interface IBasicInfo
    {
        /// <summary>
        /// Returns date when information was last changed in UTC.
        /// </summary>
        DateTime DateModified { get; }

        /// <summary>
        /// Size of this item in bytes.
        /// </summary>
        ulong Size { get; }
    }
}
