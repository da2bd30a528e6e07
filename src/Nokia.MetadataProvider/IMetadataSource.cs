namespace Nokia.MetadataProvider
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Nokia.MetadataProvider.Common;
    using Nokia.MetadataProvider.Notifications;
    using Metadata;

    /// <summary>
    /// Undefined is the zero value, so an unassigned SourceType reads as Undefined.
    /// </summary>
    public enum SourceType
    {
        Undefined,
        NcaCompanion,
        SkyDrive,
        Facebook,
        Picasa,
        Flickr,
        Local
    }

    /// <summary>
    /// A media source whose albums and media can be listed, with login state and change
    /// notifications through INotifyMetadataChanged.
    /// </summary>
    public interface IMetadataSource
        : INotifyMetadataChanged
    {

        /// <summary>
        /// Raised when IsAvailable changes; the argument is typed bool.
        /// </summary>
        event EventHandler<EventArgs<bool>> IsAvailableChanged;
        /// <summary>
        /// The argument is typed int.
        /// </summary>
        event EventHandler<EventArgs<int>> GetChildFilesChanged;

        /// <summary>
        /// Read with RequiresLogin before offering LogoutAsync or LoginAsync.
        /// </summary>
        bool CanLogout { get; }

        string CurrentAccountName { get; }

        /// <summary>
        /// Gets unique ID for this IMetadataSource
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Gets whether the source is available
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets the minumum DateTime allowed by the source (e.g. facebook does not allow DateTime before 1970)
        /// </summary>
        DateTime MinimumDateTime { get; }

        bool RequiresLogin { get; }

        SourceType SourceType { get; }

        /// <summary>
        /// Stop Nca notification
        /// </summary>
        void StopNca();

        /// <summary>
        /// Method to retrieve a group of async Tasks to retrieve all media in the album. Call ToList() against them to 
        /// retrieve actual number.
        /// </summary>
        /// <param name="album">The album where items to be retrieved</param>
        /// <param name="startOffset">start offset for pagination (optional)</param>
        /// <param name="itemCount">the items to be returned (optional)</param>
        /// <param name="chunksize">number of objets retrieved in each request (default is all, i.e., -1)</param>
        /// <param name="newestFirst">sort media by newest to oldest if true</param>
        /// <param name="cancel">Cancellation token</param>
        Task<IEnumerable<Task<Media>>> GetChildren(Album album,
                                                                           bool newestFirst,
                                                                           bool onlyAlbums,
                                                                           int startOffset = 0,
                                                                           int itemCount = -1,
                                                                           int chunksize = 0,
                                                                           CancellationToken cancel = new CancellationToken());
        /// <summary>
        /// Method to retrieve a single root album
        /// </summary>
        Task<Album> GetRootAlbum();

        /// <summary>
        /// Method to retrieve root album list, available for de several-album service or service where root album exists
        /// </summary>
        Task<List<Album>> GetRootAlbums();
        Task<Album> GetCameraRoll();

        /// <summary>
        /// Login to the source and initializes resources
        /// </summary>
        Task<bool> InitializeAsync();

        /// <summary>
        /// Login to the source
        /// </summary>
        Task<bool> LoginAsync();

        /// <summary>
        /// Logout from the source
        /// </summary>
        Task<bool> LogoutAsync();

        /// <summary>
        /// Asynchronous, so the count can come from the source rather than from anything already
        /// loaded.
        /// </summary>
        Task<int> GetFilesCount();

        /// <summary>
        /// Paired with CancelListenMediaEvents to start and stop listening.
        /// </summary>
        void ListenMediaEvents();

        void CancelListenMediaEvents();
    } 
}
