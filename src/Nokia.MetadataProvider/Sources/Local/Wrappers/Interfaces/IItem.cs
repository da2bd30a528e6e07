using System;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// Base of IFile and IFolder. DateCreated is UTC, as is IBasicInfo.DateModified, so the two
    /// compare directly. Size and the modified date need the async GetBasicInfoAsync.
    /// </summary>
    internal interface IItem
    {
        /// <summary>
        /// Returns date in UTC when item was created.
        /// </summary>
        DateTime DateCreated { get; }

        /// <summary>
        /// Returns displayname of item.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Returns name of item.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns path of item.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Deletes item.
        /// </summary>
        Task DeleteAsync();

		/// <summary>
		/// Gets the basic info.
		/// </summary>
		/// <returns>The basic info.</returns>
		Task<IBasicInfo> GetBasicInfoAsync();

    }
}
