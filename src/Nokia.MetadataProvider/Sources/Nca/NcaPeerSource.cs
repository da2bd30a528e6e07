/*
 * Exposes a paired peer device, reached through a local HTTP service, as a browsable media source
 * of albums and items. The constructor fills shared static services that every instance uses, and
 * the first instance becomes LocalNca, which owns the device-status subscribers. ActivateNcaPeer
 * must run before browsing or uploading, because it sets the user name and peer UUID that every
 * request path is built from. Browsing goes from GetChildrenInternal to batched
 * FetchDirectoryListing calls, then to MakeMedia, which turns each listing entry into an Album or
 * Item and records it in the video and root file caches. Login, logout and pairing changes are
 * single HTTP requests that succeed only on the literal response "OK".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Nca;
using Nokia.MetadataProvider.Utilities.Logging;
using FileType = Nokia.MetadataProvider.Common.FileTypes;


namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// One peer device as a metadata source; its connection, pairing and service events are also
    /// reachable through the notification and peer-source interfaces it implements.
    /// </summary>
    internal class NcaPeerSource : MetadataSourceBase, INcaNotification, INcaPeerSource, Notifications.INotifyMetadataChanged
    {
        public delegate void NotifyNcaNotification(string notification);
        /// <summary>
        /// Static, so every instance shares one subscriber list; it receives plain progress text
        /// from the upload and delete methods.
        /// </summary>
        public static event NotifyNcaNotification OnNotifyUserEvent;

        #region Metadata source reference

        /// <summary>
        /// Set once, by the first instance constructed, and never replaced;
        /// RaiseDeviceStatusChangeEvent sends every instance's status changes to this instance's
        /// subscribers.
        /// </summary>
        public static NcaPeerSource LocalNca { get; private set; }

        #endregion

        #region Variables
        private static readonly Logger LOG = Logger.GetLogger(typeof(NcaPeerSource));
        /// <summary>
        /// Assigned only in ActivateNcaPeer from the configured user name, so upload, delete and
        /// proxy-path URLs contain a null segment until a peer is activated.
        /// </summary>
        private string NcaUserName { get; set; }
        private string Status { get; set; }
        private string PairingStatus { get; set; }
        private string Operation { get; set; }
        #endregion

        #region Data members

        /// <summary>
        /// Percent-encoded space; MakeAlbum and MakeItem swap it for a real space when they build
        /// IDs, parent IDs and video paths.
        /// </summary>
        private string blankSpaceEncode = @"%20";
        private string blankSpaceDecode = " ";
        private List<FileInfo> videoFileList = new List<FileInfo>();
        /// <summary>
        /// Returns the live list, not a copy; UpdateCacheList appends every supported video seen
        /// while browsing, whatever its folder.
        /// </summary>
        public List<FileInfo> VideoFiles { get { return videoFileList; } }
        private List<FileInfo> rootFileList = new List<FileInfo>();
        /// <summary>
        /// Live list of image and video files found in the device's root folder, filled by
        /// UpdateCacheList.
        /// </summary>
        public List<FileInfo> RootFiles { get { return rootFileList; } }

        event EventHandler<EventArgs<ProximityArgs>> _OnNcaServiceStarted;
        /// <summary>
        /// Subscribing and unsubscribing use a lock-free compare-and-swap loop, so concurrent
        /// callers can change the handler chain without losing each other's updates.
        /// </summary>
        public event EventHandler<EventArgs<ProximityArgs>> OnNcaServiceStarted
        {
            add
            {
                // Snapshot of the current chain; if another thread swaps the field before
                // CompareExchange, the returned value differs from the snapshot and the loop
                // retries with the newer chain.
                var wasValue = _OnNcaServiceStarted;
                EventHandler<EventArgs<ProximityArgs>> assumedValue;
                do
                {
                    assumedValue = wasValue;
                    // Delegate.Combine builds a new delegate instead of changing the old one, so
                    // the value is only published through the atomic exchange below.
                    var newValue = (EventHandler<EventArgs<ProximityArgs>>)Delegate.Combine(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaServiceStarted, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
            remove
            {
                var wasValue = _OnNcaServiceStarted;
                EventHandler<EventArgs<ProximityArgs>> assumedValue;
                do
                {
                    assumedValue = wasValue;
                    var newValue = (EventHandler<EventArgs<ProximityArgs>>)Delegate.Remove(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaServiceStarted, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
        }

        EventHandler _OnNcaServiceStopped;
        /// <summary>
        /// Uses the same compare-and-swap subscription loop as the service-started event.
        /// </summary>
        public event EventHandler OnNcaServiceStopped
        {
            add
            {
                var wasValue = _OnNcaServiceStopped;
                EventHandler assumedValue;
                do
                {
                    assumedValue = wasValue;
                    var newValue = (EventHandler)Delegate.Combine(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaServiceStopped, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
            remove
            {
                var wasValue = _OnNcaServiceStopped;
                EventHandler assumedValue;
                do
                {
                    assumedValue = wasValue;
                    var newValue = (EventHandler)Delegate.Remove(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaServiceStopped, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
        }

        event EventHandler<EventArgs<NcaDeviceStatusChangeArgs>> _OnNcaDeviceStatusChangeEvent;
        /// <summary>
        /// Same lock-free subscription pattern; RaiseDeviceStatusChangeEvent reads this field only
        /// on LocalNca.
        /// </summary>
        public event EventHandler<EventArgs<NcaDeviceStatusChangeArgs>> OnNcaDeviceStatusChangeEvent
        {
            add
            {
                var wasValue = _OnNcaDeviceStatusChangeEvent;
                EventHandler<EventArgs<NcaDeviceStatusChangeArgs>> assumedValue;
                do
                {
                    assumedValue = wasValue;
                    var newValue = (EventHandler<EventArgs<NcaDeviceStatusChangeArgs>>)Delegate.Combine(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaDeviceStatusChangeEvent, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
            remove
            {
                var wasValue = _OnNcaDeviceStatusChangeEvent;
                EventHandler<EventArgs<NcaDeviceStatusChangeArgs>> assumedValue;
                do
                {
                    assumedValue = wasValue;
                    var newValue = (EventHandler<EventArgs<NcaDeviceStatusChangeArgs>>)Delegate.Remove(assumedValue, value);
                    wasValue = System.Threading.Interlocked.CompareExchange(ref _OnNcaDeviceStatusChangeEvent, newValue, assumedValue);
                } while (wasValue != assumedValue);
            }
        }


        private Album _rootAlbum;
        #endregion

        #region Public Properties

        /// <summary>
        /// Built lazily from the current peer name and UUID; DeactivateNcaPeer clears it so the
        /// next read rebuilds it with the values set by the next activation.
        /// </summary>
        public Album RootAlbum
        {
            get
            {
                // always have a root album
                if (_rootAlbum == null)
                {
                    _rootAlbum = MakeRootAlbum();
                }

                return _rootAlbum;
            }
        }

        public string PrivateIP { get; set; }
        public string NcaPeerName { get; set; }
        public string NcaPeerUUID { get; set; }
        /// <summary>
        /// The three services are static and shared by every instance, so injecting one through any
        /// constructor replaces it for all sources.
        /// </summary>
        private static INcaHttpClient HttpClient { get; set; }
        private static INcaDataService DataService { get; set; }
        public static INcaServiceHelper ServiceHelper { get; set; }

        #endregion

        #region Public Methods

        #region Constructor
        /// <summary>
        /// All parameters are optional; when they are null, the existing shared services are kept
        /// or the defaults are created, which lets a test inject fakes once.
        /// </summary>
        public NcaPeerSource(INcaDataService ncaDataService = null, INcaServiceHelper ncaServiceHelper = null, INcaHttpClient ncaHttpClient = null)
            : base(false)
        {
            // A service is replaced when the caller supplies one, and otherwise created only if
            // none exists yet; for example, a second parameterless construction keeps the first
            // instance's client.
            if (HttpClient == null || ncaHttpClient != null) HttpClient = ncaHttpClient ?? new NcaHttpClient();
            // The default data service is built on the HttpClient chosen on the previous line, so
            // the client has to be assigned first.
            if (DataService == null || ncaDataService != null) DataService = ncaDataService ?? new NcaDataService(HttpClient);
            if (ServiceHelper == null || ncaServiceHelper != null) ServiceHelper = ncaServiceHelper ?? NcaServiceHelper.Instance;
            // Only the first instance ever becomes LocalNca; later instances still share the
            // static services.
            if (LocalNca == null) LocalNca = this;
        }
        #endregion

        #region NcaDataService
        /// <summary>
        /// Returns one page of a folder: the video listing alone when isVideoOnly is set, otherwise
        /// the general listing with the video entries merged into it.
        /// </summary>
        public NcaDirectoryList FetchDirectoryListing(string userName, string sourceID, string parent, int startIndex, int endIndex, bool isVideoOnly = false,
                                                       NcaHttpRequest.OnChildFilesChangedDelegate childFilesChanged = null)
        {
            try
            {
                // The video listing is always requested first, including when the full listing is
                // wanted, because its entries are merged into that listing below.
                var videoDirList = DataService.GetPeerVideoDirectoryListing(userName, sourceID, parent, startIndex, endIndex);

                if (isVideoOnly)
                {
                    return videoDirList;
                }

                var dirList = DataService.GetPeerDirectoryListing(userName, sourceID, parent, startIndex, endIndex, childFilesChanged);

                IEnumerable<NcaDirectoryListItem> dbItem;

                // If either listing is null, nothing is merged and the general listing, possibly
                // null, is returned as it came.
                if (videoDirList != null && dirList != null)
                {
                    foreach (var videoItem in videoDirList.Items)
                    {
                        if (videoItem.IsDir)
                        {
                            // A video folder is a duplicate when the general list holds the same
                            // name at the Pictures form of its path; for example, Trip under
                            // /fs/Videos/ is skipped when Trip exists under /fs/Pictures/.
                            dbItem = dirList.Items.Where(x => x.Name == videoItem.Name && x.Path == GetProxyAlbumPath(videoItem.Path));
                            if (dbItem.Any())
                            {
                                continue;
                            }
                        }
                        // Video files are always appended, and so are video folders with no
                        // Pictures twin; Total is raised by one for each, so it counts the merged
                        // entries.
                        dirList.Items.Add(videoItem);
                        dirList.Total += 1;
                    }
                }
                return dirList;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region Upload
        /// <summary>
        /// Uploads a file into the peer's Pictures folder through the local service and returns the
        /// data service's result.
        /// </summary>
        public bool UploadFile(string sourceFileRelativePath)
        {
            try
            {
                if (OnNotifyUserEvent != null)
                    OnNotifyUserEvent("Upload to NCA started...");

                // The destination is built from NcaUserName and NcaPeerUUID, so ActivateNcaPeer
                // must already have run.
                string destinationUrl = "http://localhost:9000/api/v1.0/users/" + NcaUserName + "/devices/" + NcaPeerUUID + "/fs/Pictures/";
                if (OnNotifyUserEvent != null)
                    OnNotifyUserEvent("Request: " + destinationUrl + "\nSource: " + sourceFileRelativePath);
                return DataService.UploadFile(destinationUrl, string.Empty, sourceFileRelativePath);
            }
            catch
            {
                if (OnNotifyUserEvent != null)
                    OnNotifyUserEvent("Upload to NCA: FAILED");
                throw;
            }
            finally
            {
                // The finally block runs on success and on failure, so a failed upload posts the
                // FAILED message, then COMPLETED, before the exception propagates.
                if (OnNotifyUserEvent != null)
                    OnNotifyUserEvent("Upload to NCA: COMPLETED");
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete item
        /// </summary>
        /// <param name="media">item to delete.</param>
        public bool DeleteMedia(Media media)
        {
            if (OnNotifyUserEvent != null)
                OnNotifyUserEvent("DELETE Requested for: " + media.Path);

            // The media path goes to the service as it is; a null media throws
            // NullReferenceException at the notification line above, before any request.
            return DataService.DeleteMedia(NcaUserName, NcaPeerUUID, media.Path);
        }
        #endregion

        #endregion

        #region Source Type and Online
        public override SourceType SourceType
        {
            get { return SourceType.NcaCompanion; }
        }

        public override DateTime MinimumDateTime
        {
            get { throw new NotImplementedException(); }
        }

        public override bool RequiresLogin
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Album & Media Path
        /// <summary>
        /// return the proxy path of album
        /// </summary>
        /// <param name="albumPath"></param>
        /// <returns></returns>
        public string GetProxyAlbumPath(string albumPath)
        {
            // Maps a Videos folder path of this user and device to its Pictures twin; for example,
            // .../devices/X/fs/Videos/Trip/ becomes .../devices/X/fs/Pictures/Trip/, and any other
            // path is returned unchanged.
            string URI = "api/v1.0/users/" + NcaUserName + "/devices/" + NcaPeerUUID;
            return albumPath.Replace(URI + "/fs/Videos/", URI + "/fs/Pictures/");
        }
        /// <summary>
        /// Builds an album whose Path is an absolute local-service URL and whose ID is the relative
        /// folder with internal markers removed and spaces decoded.
        /// </summary>
        public Album MakeAlbum(string path, string albumName, DateTime date)
        {
            // With a name, the path becomes path/name/ with double slashes collapsed: "/a/b/" plus
            // "c" gives "/a/b//c/" and then "/a/b/c/". The host prefix is added after the
            // collapse, so its "//" is untouched. With an empty name, the path is used as given.
            Album a = new Album(this)
            {
                Created = date,
                SourceID = this.NcaPeerUUID,
                Path = NcaConfig.HttpLocalhostUri.TrimEnd('/') + (albumName.Length == 0 ? path : ((path + "/" + albumName + "/")).Replace("//", "/")),
                Source = SourceType.NcaCompanion,
                ID = albumName.Length == 0 ? path : ((path + "/" + albumName + "/")).Replace("//", "/").Replace("/<INTERNAL>", "").Replace(blankSpaceEncode, blankSpaceDecode),
                Title = albumName

            };

            return a;
        }

        /// <summary>
        /// create item
        /// </summary>
        /// <param name="dirListItem"></param>
        /// <returns></returns>
        public Item MakeItem(NcaDirectoryListItem dirListItem, bool notifyChildFileChanges = true,
                                    Album mediaAlbum = null, string parent = "", string sourceID = "")
        {
            // Returns null for names the OS does not treat as media, so callers must expect a null
            // item.
            if (!FileType.IsOsSupportedMediaFile(dirListItem.Name))
            {
                return null;
            }

            Item mediaItem = null;
            // Supported video files become Video objects; every other supported media file falls
            // through to the picture branch below, because mediaItem is still null there.
            if (FileType.IsOsSupportedVideoFile(dirListItem.Name))
            {
                // Missing or non-video metadata is replaced by an empty metadata object, so the
                // property reads below never dereference null.
                NcaDirectoryVideoMetadata videoItem = dirListItem.Meta as NcaDirectoryVideoMetadata;
                if (videoItem == null)
                {
                    videoItem = new NcaDirectoryVideoMetadata();
                }

                var retUrl = NcaConfig.HttpLocalhostUri.TrimEnd('/');
                var thumbUrl = retUrl + videoItem.ThumbUrl;

                string ParentId = dirListItem.Path;
                // The parent ID is the listing path with the internal marker removed and %20
                // turned back into spaces, matching how MakeAlbum builds album IDs.
                ParentId = ParentId.Replace("/<INTERNAL>", "").Replace(blankSpaceEncode, blankSpaceDecode);


                var largeThumb = retUrl + videoItem.ResizeUrl;

                // The video URL is the host root plus path and name, with encoded spaces decoded;
                // it serves as both Path and ID.
                var itemUrl = (retUrl + dirListItem.Path + dirListItem.Name).Replace(this.blankSpaceEncode, this.blankSpaceDecode);
                string[] videoDurationArr = videoItem?.Duration?.Split(':');

                int hours = 0, minutes = 0, seconds = 0; //duration values in hours:mins:secs

                // Only an h:m:s duration is parsed; "01:02:03" gives 1 hour, 2 minutes and 3
                // seconds, any other shape leaves a zero duration, and a non-numeric part makes
                // Convert.ToInt32 throw FormatException.
                if (videoDurationArr?.Length == 3)
                {
                    hours = Convert.ToInt32(videoDurationArr[0]);
                    minutes = Convert.ToInt32(videoDurationArr[1]);
                    seconds = Convert.ToInt32(videoDurationArr[2]);
                }

                double? latitudeVideo = null;
                double? longitudeVideo = null;

                if (videoItem != null)
                {
                    this.CreateLocation(videoItem, out latitudeVideo, out longitudeVideo);
                }


                // Created and LastModified both come from the metadata date, or DateTime.MinValue
                // when it is empty. Tags are split on commas into People. SourceID is taken from
                // the album when one is given, and otherwise from the sourceID argument.
                mediaItem = new Nokia.MetadataProvider.Metadata.Video()
                {
                    Author = videoItem == null || videoItem.Author == null ? String.Empty : videoItem.Author,
                    Source = SourceType.NcaCompanion,
                    CameraManufacturer = videoItem == null ? String.Empty : videoItem.CameraManufacturer,
                    CameraModel = videoItem == null ? String.Empty : videoItem.CameraModel,
                    Created = ((videoItem != null) && (videoItem.Date != null && videoItem.Date != string.Empty)) ? FormatMetadataDateTime(videoItem.Date) : DateTime.MinValue,
                    LastModified = ((videoItem != null) && (videoItem.Date != null && videoItem.Date != string.Empty)) ? FormatMetadataDateTime(videoItem.Date) : DateTime.MinValue,
                    Height = videoItem == null ? 0 : videoItem.Height,
                    People = videoItem.Tags == null ? null : videoItem.Tags.Split(','),
                    Rating = videoItem == null ? string.Empty : videoItem.Rating,
                    Width = videoItem == null ? 0 : videoItem.Width,
                    FileName = dirListItem.Name,
                    FileSize = (ulong)(videoItem == null ? 0 : videoItem.Size),
                    ParentId = ParentId,
                    Path = itemUrl,
                    SmallThumbnailPath = thumbUrl,
                    LargeThumbnailPath = largeThumb,
                    ID = itemUrl,
                    SourceID = (mediaAlbum != null ? mediaAlbum.SourceID : sourceID),
                    Latitude = latitudeVideo,
                    Longitude = longitudeVideo,
                    Duration = new TimeSpan(hours, minutes, seconds),
                };
            }
            else if ((mediaItem == null) || (FileType.IsOsSupportedImageFile(dirListItem.Name)))
            {
                // Picture branch: the same metadata fallback as for video. It sets no small
                // thumbnail, and the URL keeps any encoded spaces.
                NcaDirectoryPictureMetadata pictureItem = dirListItem.Meta as NcaDirectoryPictureMetadata;
                if (pictureItem == null)
                {
                    pictureItem = new NcaDirectoryPictureMetadata();
                }

                var retUrl = NcaConfig.HttpLocalhostUri.TrimEnd('/');

                string ParentId = dirListItem.Path;
                ParentId = ParentId.Replace("/<INTERNAL>", "").Replace(blankSpaceEncode, blankSpaceDecode);


                var largeThumb = retUrl + pictureItem.ResizeUrl;

                var itemUrl = retUrl + dirListItem.Path + dirListItem.Name;

                double? latitudeFile = null;
                double? longitudeFile = null;

                if (pictureItem != null)
                {
                    this.CreateLocation(pictureItem, out latitudeFile, out longitudeFile);
                }

                mediaItem = new Nokia.MetadataProvider.Metadata.Item()
                {
                    Author = pictureItem == null || pictureItem.Author == null ? String.Empty : pictureItem.Author,
                    Source = SourceType.NcaCompanion,
                    CameraManufacturer = pictureItem == null ? String.Empty : pictureItem.CameraManufacturer,
                    CameraModel = pictureItem == null ? String.Empty : pictureItem.CameraModel,
                    Created = ((pictureItem != null) && (pictureItem.Date != null && pictureItem.Date != string.Empty)) ? FormatMetadataDateTime(pictureItem.Date) : DateTime.MinValue,
                    LastModified = ((pictureItem != null) && (pictureItem.Date != null && pictureItem.Date != string.Empty)) ? FormatMetadataDateTime(pictureItem.Date) : DateTime.MinValue,
                    Height = pictureItem == null ? 0 : pictureItem.Height,
                    People = pictureItem.Tags == null ? null : pictureItem.Tags.Split(','),
                    Rating = pictureItem == null ? string.Empty : pictureItem.Rating,
                    Width = pictureItem == null ? 0 : pictureItem.Width,
                    FileName = dirListItem.Name,
                    FileSize = (ulong)(pictureItem == null ? 0 : pictureItem.Size),
                    ParentId = ParentId,
                    Path = itemUrl,
                    SmallThumbnailPath = "",
                    LargeThumbnailPath = largeThumb,
                    ID = itemUrl,
                    SourceID = (mediaAlbum != null ? mediaAlbum.SourceID : sourceID),
                    Latitude = latitudeFile,
                    Longitude = longitudeFile
                };

                // Only picture items report a child-file change, one file at a time, and only when
                // the caller asks for it.
                if (notifyChildFileChanges)
                    this.OnChildFilesChanged(1);
            }

            return mediaItem;
        }
        /// <summary>
        /// Update video or root items
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public void UpdateCacheList(string path, string name)
        {
            // Records a listing entry in the cache lists; duplicates are detected through
            // List.Contains and so rely on FileInfo's equality.
            FileInfo fileInfo = new FileInfo(path, name);

            // Video files are cached whatever folder they are in.
            if (FileType.IsOsSupportedVideoFile(name) && !videoFileList.Contains(fileInfo))
            {
                videoFileList.Add(fileInfo);
            }

            // Only files directly in the root folder, images or videos, go into the root list.
            if (IsRootPath(path) == true)
            {
                if (FileType.IsOsSupportedImageFile(name) || FileType.IsOsSupportedVideoFile(name))
                {
                    if (!rootFileList.Contains(fileInfo))
                    {
                        rootFileList.Add(new FileInfo(path, name));
                    }
                }
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Completes synchronously with the lazily built root album.
        /// </summary>
        protected override async Task<Album> GetRootAlbumInternal()
        {
            return RootAlbum;
        }

        /// <summary>
        /// Pages through a folder of the peer with the batch enumerator; each batch is fetched by
        /// FetchDirectoryListing and each entry becomes media through MakeMedia.
        /// </summary>
        protected async override Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            // Converts the album's absolute URL path into the relative folder path that the data
            // service expects.
            string parent = PathUtil.GetNcaPath(album.Path);

            var enumerator = new AsyncBatchEnumerator<Album, Media, NcaDirectoryListItem>(10);

            Exception exceptionOccured = null;
            // A fetch failure is stored rather than thrown at once, so the result can be decided
            // after the null check below: a listing is returned, the stored exception is rethrown,
            // or null is returned.
            enumerator.BatchInitializer = async (a, startIndex, endIndex) =>
            {
                NcaDirectoryList dirList = null;
                try
                {
                    dirList = await Task.Run(() => FetchDirectoryListing(NcaUserName, NcaPeerUUID, parent, startIndex, endIndex));
                }
                catch (Exception e)
                {
                    exceptionOccured = e;
                }

                if (dirList != null)
                {
                    // remove all non-image/video files
                    for (int i = dirList.Items.Count - 1; i >= 0; i--)
                    {
                        // The loop runs backwards so RemoveAt does not shift entries that have not
                        // been checked yet. Folders are always kept, and files stay only when the
                        // helper accepts them.
                        var item = dirList.Items[i];
                        if (!item.IsDir && !NcaServiceHelper.IsValidDirectoryListItem(item))
                        {
                            dirList.Items.RemoveAt(i);
                        }
                    }

                    return dirList.Items;
                }
                else if (exceptionOccured != null)
                {
                    throw exceptionOccured;
                }
                else
                {
                    return null;
                }
            };

            // Each entry is mapped lazily: folders become albums, and files become items and
            // update the cache lists.
            enumerator.CurrentGetter = item => MakeMedia(item, album, parent);
            await enumerator.Initialize(album);
            return enumerator;
        }

        #region Overrides

        /// <summary>
        /// Startup is delegated to the shared service helper, and its result is returned.
        /// </summary>
        public override async Task<bool> InitializeAsync()
        {
            return await ServiceHelper.StartNca();
        }

        protected async override Task<bool> LoginUIAsync()
        {
            // A peer that asked for pairing is confirmed as paired; any other state gets a
            // connection request instead.
            if (PairingStatus == "pairing_requested")
            {
                return await SendPairedRequest();
            }
            else
            {
                return await SendConnectionRequest();
            }
        }
        /// <summary>
        /// Logging out marks the peer's pairing as rejected through the local service.
        /// </summary>
        public async override Task<bool> LogoutAsync()
        {
            return await SendDisconnectRequest();
        }

        #endregion

        #region Overrides : Media Listeners

        /// <summary>
        /// Registers this source with the shared helper; it does nothing if no helper is set.
        /// </summary>
        public override void ListenMediaEvents()
        {
            if (ServiceHelper != null)
            {
                ServiceHelper.ListenMediaEvents(this);
            }
        }

        public override void CancelListenMediaEvents()
        {
            if (ServiceHelper != null)
            {
                ServiceHelper.CancelListenMediaEvents(this);
            }
        }
        #endregion

        public async override Task<int> GetFilesCount()
        {
            _totalFilesCount = 0;
            return _totalFilesCount;
        }

        /// <summary>
        /// Depth-first walk of the folder tree; each GetDirectoryListing call adds its listing
        /// totals to _totalFilesCount, and the recursion stops at folders with no subfolders.
        /// </summary>
        private async Task GetSubfolders(string albumPath)
        {
            List<NcaDirectoryListItem> dirListing = await GetDirectoryListing(albumPath);
            foreach (NcaDirectoryListItem item in dirListing)
            {
                string parent = NcaConfig.HttpLocalhostUri.TrimEnd('/');
                // Joins the folder path and name the same way MakeAlbum does, then prefixes the
                // host root so that GetDirectoryListing can strip it again.
                string NewAlbumPath = item.Name.Length == 0 ? item.Path : ((item.Path + "/" + item.Name + "/")).Replace("//", "/");
                string absolutePath = parent + NewAlbumPath;
                await GetSubfolders(absolutePath);
            }
        }

        /// <summary>
        /// Get the sub-folders of a folder of the NCA peer device
        /// </summary>
        /// <param name="albumPath">current folder path</param>
        /// <returns>list of the folder items found in the current folder</returns>
        private async Task<List<NcaDirectoryListItem>> GetDirectoryListing(string albumPath)
        {
            // Filled by the batch initializer as a side effect; the enumerator's own output is not
            // used by this method.
            List<NcaDirectoryListItem> dirListing = new List<NcaDirectoryListItem>();
            string parent = PathUtil.GetNcaPath(albumPath);

            var enumerator = new AsyncBatchEnumerator<string, string, NcaDirectoryListItem>(10);

            Exception exceptionOccured = null;

            enumerator.BatchInitializer = async (a, startIndex, endIndex) =>
            {
                NcaDirectoryList dirList = null;

                try
                {
                    // Passes OnChildFilesChanged so that the data service can report file changes
                    // while the listing is fetched.
                    dirList = await Task.Run(() => FetchDirectoryListing(NcaUserName, NcaPeerUUID, parent, startIndex, endIndex, false, OnChildFilesChanged));
                }
                catch (Exception e)
                {
                    exceptionOccured = e;
                }

                if (dirList != null)
                {
                    // Adds this batch's Total, which already includes merged video entries, to the
                    // running count.
                    _totalFilesCount += (int)dirList.Total;
                    // Only folders are collected, because the caller recurses into them.
                    IEnumerable<NcaDirectoryListItem> dirItems = dirList.Items.Where((NcaDirectoryListItem item) => item.IsDir == true);
                    dirListing.AddRange(dirItems);
                    return dirList.Items;
                }
                else if (exceptionOccured != null)
                {
                    throw exceptionOccured;
                }
                else
                {
                    return null;
                }
            };

            // Maps each entry to its path string; the enumerator needs a getter even though the
            // collected folder list is what gets returned.
            enumerator.CurrentGetter = item => GetItem(item);
            await enumerator.Initialize(albumPath);
            return dirListing;
        }

        private string GetItem(NcaDirectoryListItem item)
        {
            return item.Path;
        }

        /// <summary>
        /// Asks the local service to connect to the peer; true only when the service answers
        /// exactly "OK", and false when it answers null or anything else.
        /// </summary>
        public async Task<bool> SendConnectionRequest()
        {
            bool result = false;
            string URL = "http://localhost:9000/api/v1.0/users/anonymous/devices/" + NcaPeerUUID + "/connection";
            string response = HttpClient.RequestPost(URL, string.Empty, null);
            if (response != null)
            {
                switch (response)
                {
                    case "OK":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }

        public async Task<bool> SendPairedRequest()
        {
            bool result = false;

            string URL = "http://localhost:9000/api/v1.0/users/anonymous/devices/" + NcaPeerUUID;
            // A PUT that sets the peer's pairing status to paired; the result is true only on the
            // literal response "OK".
            string requestBody = "{\"meta\":{\"pairing_status\":\"paired\"}}";
            string response = HttpClient.RequestPut(URL, requestBody);
            result = response == "OK";

            return result;
        }

        /// <summary>
        /// Sends the same PUT as pairing, but with the status rejected; the result is true only on
        /// "OK".
        /// </summary>
        public async Task<bool> SendDisconnectRequest()
        {
            bool result = false;

            string URL = "http://localhost:9000/api/v1.0/users/anonymous/devices/" + NcaPeerUUID;
            string requestBody = "{\"meta\":{\"pairing_status\":\"rejected\"}}";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            string response = HttpClient.RequestPut(URL, requestBody);
            result = false;
            if (response != null)
            {
                switch (response)
                {
                    case "OK":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Invokes this instance's started subscribers with the caller's sender and arguments; it
        /// does nothing when there are none.
        /// </summary>
        public void RaiseNcaStartedEvent(object sender, EventArgs<ProximityArgs> e)
        {
            if (this._OnNcaServiceStarted != null)
                this._OnNcaServiceStarted(sender, e);
        }

        public void RaiseNcaStoppedEvent(object sender, System.EventArgs e)
        {
            if (this._OnNcaServiceStopped != null)
                this._OnNcaServiceStopped(sender, e);
        }

        public string GetPeerList(string userID)
        {
            return DataService.GetPeerList(userID);
        }

        /// <summary>
        /// Copies the peer's identity and status into this source, marks it available, and then
        /// notifies LocalNca's subscribers. This must run before any method that builds a request
        /// URL.
        /// </summary>
        public void ActivateNcaPeer(NcaPeerListItem peerItem)
        {
            this.NcaUserName = NcaConfig.UserName;
            this.NcaPeerName = peerItem.FriendlyName;
            this.CurrentAccountName = peerItem.FriendlyName;
            this.PrivateIP = peerItem.PrivateIp;
            this.ID = peerItem.UUID;
            this.NcaPeerUUID = peerItem.UUID;
            this.IsAvailable = true;
            Status = peerItem.Status.ToString();
            PairingStatus = peerItem.Meta.PairingStatus;
            Operation = peerItem.Operation;
            // Activation reports IsConnected as false; the connected flag is not changed by this
            // call.
            RaiseDeviceStatusChangeEvent(false);
        }

        /// <summary>
        /// Builds the status arguments from this instance's current fields and raises them on
        /// LocalNca's subscriber list, with this instance as sender.
        /// </summary>
        private void RaiseDeviceStatusChangeEvent(bool isConnected)
        {
            if (LocalNca._OnNcaDeviceStatusChangeEvent != null)
            {
                NcaDeviceStatusChangeArgs ncaDeviceStatusChangeArgs = new NcaDeviceStatusChangeArgs()
                {
                    DeviceName = NcaPeerName,
                    IsConnected = isConnected,
                    Status = Status,
                    PairingStatus = PairingStatus,
                    Operation = Operation
                };
                EventArgs<NcaDeviceStatusChangeArgs> ea = new EventArgs<NcaDeviceStatusChangeArgs>(ncaDeviceStatusChangeArgs);
                LocalNca._OnNcaDeviceStatusChangeEvent(this, ea);
            }
        }

        /// <summary>
        /// Drops the cached root album so the next RootAlbum read rebuilds it, marks the source
        /// unavailable, and reports the status OFF.
        /// </summary>
        public void DeactivateNcaPeer()
        {
            _rootAlbum = null;
            this.IsAvailable = false;
            Status = "OFF";
            RaiseDeviceStatusChangeEvent(false);
        }

        /// <summary>
        /// A synthesized root with an empty path and a fixed ID; its title falls back to a generic
        /// name when no peer name is set.
        /// </summary>
        private Album MakeRootAlbum()
        {
            return new Album(this)
            {
                Created = DateTime.Now,
                SourceID = NcaPeerUUID,
                Path = string.Empty,
                Source = SourceType.NcaCompanion,
                ID = "NCAPeerRoot",
                IsSynthesized = true,
                Title = NcaPeerName == null ? "Peer device" : NcaPeerName
            };
        }

        private Album MakeAlbum(NcaDirectoryListItem dirListItem)
        {
            // Missing metadata is replaced by an empty picture metadata object so that a Date can
            // still be read; Convert.ToDateTime turns a null string into DateTime.MinValue.
            NcaDirectoryItemMetadata itemMetadata = dirListItem.Meta;
            if (itemMetadata == null)
            {
                itemMetadata = new NcaDirectoryPictureMetadata();
            }

            return MakeAlbum(dirListItem.Path, dirListItem.Name, Convert.ToDateTime(itemMetadata.Date));
        }

        /// <summary>
        /// Converts a colon-separated date such as "2014:05:06 10:11:12" into "2014/05/06 10:11:12"
        /// and parses it with Convert.ToDateTime, which uses the current culture.
        /// </summary>
        private DateTime FormatMetadataDateTime(string unformattedDate)
        {
            String[] parts = unformattedDate.Split(' ');
            string dateTime = string.Empty;
            if (parts.Length > 0)
            {
                // Only the first token has its colons replaced, so the time part keeps its colons;
                // tokens after the third are dropped.
                dateTime = parts[0].Replace(':', '/');
            }

            if (parts.Length >= 2)
            {
                dateTime += (" " + parts[1]);
            }

            if (parts.Length > 2)
            {
                dateTime += (" " + parts[2]);
            }

            // An empty or unparsable string makes Convert.ToDateTime throw FormatException; the
            // callers in MakeItem skip empty dates beforehand.
            return (Convert.ToDateTime(dateTime));
        }

        /// <summary>
        /// Entry point for each enumerated listing entry: null gives null, a folder gives an album,
        /// and a file is cached and then turned into an item.
        /// </summary>
        private Media MakeMedia(NcaDirectoryListItem dirListItem, Album album, string parent = null)
        {
            if (dirListItem == null)
            {
                LOG.Debug("AddGroupItems(...): item == null");
                return null;
            }

            if (dirListItem.IsDir)
            {
                return MakeAlbum(dirListItem);
            }

            // Files are cached before MakeItem filters them, so a video that MakeItem accepts is
            // already recorded in the video list.
            UpdateCacheList(dirListItem.Path, dirListItem.Name);

            return MakeItem(dirListItem, true, album, parent);
        }


        /// <summary>
        /// Both outputs start as null and each is set independently; for example, a latitude of
        /// "12.5" with an unparsable longitude gives 12.5 and null.
        /// </summary>
        private void CreateLocation(NcaDirectoryItemMetadata metadata, out double? latitude, out double? longitude)
        {
            latitude = null;
            longitude = null;

            if (metadata == null)
                return;

            double temp;
            // TryParse uses the current culture, so a decimal point or comma is read according to
            // that culture's rules.
            if (Double.TryParse(metadata.Latitude, out temp))
            {
                latitude = temp;
            }

            if (Double.TryParse(metadata.Longitude, out temp))
            {
                longitude = temp;
            }
        }

        /// <summary>
        /// A path is the root when GetNcaPath reduces it to an empty relative path.
        /// </summary>
        private bool IsRootPath(string path)
        {
            return PathUtil.GetNcaPath(path).Length == 0;
        }
        #endregion // Internal Methods
    }
}
