using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Which version of an item GetFreshUrl returns the URL of.
    /// </summary>
    public enum FileType
    {
        Original,
        ScreenSize,
        Thumbnail
    }

    /// <summary>
    /// Different SkyDrive internet access behaviors should implement this interface. 
    /// </summary>
    public interface ISkyDriveAccessBehavior
    {
        /// <summary>
        /// Raised with the number of children in a page just fetched.
        /// </summary>
        event EventHandler<EventArgs<int>> GetChildFilesChanged;

        bool CanLogout { get; set; }

        /// <summary>
        /// True while an interactive login is running.
        /// </summary>
        bool IsLoggingIn { get; set; }

        /// <summary>
        /// Some behaviors may require login while some do not.
        /// </summary>
        bool RequiresLogin { get; }

        string CurrentAccountName { get; set; }

        Task<bool> LoginUIAsync();

        /// <summary>
        /// Some behaviors may require initializing of the client resource with a single login and then access to those resources via PC.
        /// </summary>
        /// <returns>Return true if successfully initialized.</returns>
        Task<bool> InitializeAsync();

        /// <summary>
        /// Login.
        /// </summary>
        bool Login();

        /// <summary>
        /// Logout.
        /// </summary>
        bool Logout();

        /// <summary>
        /// Metadata at the given path, as a map of names to values.
        /// </summary>
        Task<IDictionary<string, object>> GetAlbumMetadata(string path);

        Task<int> GetFilesCount();

        /// <summary>
        /// Returns a page of the album's children. Its exact form is left to each behavior.
        /// </summary>
        Task<object> GetChildrenMetadata(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel);
        Task<object> GetPeopleTagsMetadata(string itemID);

        Task<object> GetMetadataWithStreams(string url);

        Task<object> GetVideoInformation(string id);

        /// <summary>
        /// Returns the item's current URL for the requested version.
        /// </summary>
        Task<string> GetFreshUrl(string itemId,FileType filetype);
    }
}
