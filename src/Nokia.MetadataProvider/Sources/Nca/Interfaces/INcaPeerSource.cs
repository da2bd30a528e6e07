/*
 * Describes one NCA peer as a metadata source that also reports metadata changes through
 * INotifyMetadataChanged. It exposes availability, root and video file lists, a root album and
 * settable peer identity such as private IP, name and UUID. Its methods activate or deactivate the
 * peer from a peer-list item, fetch directory listings by index range, upload or delete media, and
 * build Album and Item objects from listing data.
 */
using System.Collections.Generic;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Utilities.Logging;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Nca peer interface defines the capabilities that NCA peer instance can provided.
    /// </summary>
    internal interface INcaPeerSource : INotifyMetadataChanged
    {
        #region Read Only Properties
        /// <summary>
        /// Gets a value indicating whether source is available.
        /// </summary>
        bool IsAvailable { get;}

        List<FileInfo> RootFiles
        {
            get;
        }

        List<FileInfo> VideoFiles
        {
           get;
        }

        Album RootAlbum
        {
            get;
        }

        string PrivateIP { get; set; }

        string NcaPeerName { get; set; }

        string NcaPeerUUID { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// isVideoOnly defaults to false and the delegate to null, so a plain call asks for the
        /// general listing.
        /// </summary>
        NcaDirectoryList FetchDirectoryListing(string userName, string sourceID, string parent, int startIndex, int endIndex, bool isVideoOnly = false, NcaHttpRequest.OnChildFilesChangedDelegate childFilesChanged = null);

        void RaiseNcaStartedEvent(object sender, EventArgs<ProximityArgs> e);

        void RaiseNcaStoppedEvent(object sender, System.EventArgs e);

        void ActivateNcaPeer(NcaPeerListItem peerItem);

        void DeactivateNcaPeer();

        bool UploadFile(string sourceFileRelativePath);

        bool DeleteMedia(Media media);

        string GetProxyAlbumPath(string albumPath);
        Album MakeAlbum(string path, string albumName, System.DateTime date);
        /// <summary>
        /// Every parameter after dirListItem is optional: notifications default on, the album to
        /// null, and parent and sourceID to empty strings.
        /// </summary>
        Item MakeItem(NcaDirectoryListItem dirListItem, bool notifyChildFileChanges = true, Album mediaAlbum = null, string parent = "", string sourceID = "");
        void UpdateCacheList(string path, string name);
        #endregion
    }
}
