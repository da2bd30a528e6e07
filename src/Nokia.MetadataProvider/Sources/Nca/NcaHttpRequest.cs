/*
 * Builds REST routes for a user's devices and their picture and video folders, and sends them
 * through an INcaHttpClient to NcaConfig.HttpLocalhostUri. GetDirectoryListing fetches listings.
 * It either sends one X-NCC-Range window or, when startIndex is -1, sends no range and then
 * requests windows of up to 10 items until the reported Total is reached. New items are merged by
 * Name and Path. Upload and delete results are judged by the string the client returns: the status
 * name Created for uploads, an empty string for deletes.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;

    using Nokia.MetadataProvider.Extensions;
    using Nokia.MetadataProvider.Utilities.Logging;

    internal class NcaHttpRequest {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NcaHttpRequest" /> class.
        /// </summary>
        public NcaHttpRequest(INcaHttpClient ncaHttpClient = null) {
            // With no client given, the real NcaHttpClient with its 30 second default timeout is
            // used.
            if (ncaHttpClient == null) {
                ncaHttpClient = new NcaHttpClient();
            }
            this.Client = ncaHttpClient;
        }

        private INcaHttpClient Client { get; set; }
        #endregion Constructors

        #region Fields

        private readonly Logger log = Logger.GetLogger(typeof(NcaHttpRequest));

        #endregion Fields


        #region Events

        private delegate void OnNotifyUser(string response);

        /// <summary>
        /// Receives the item count of each batch as it arrives, not a running total.
        /// </summary>
        public delegate void OnChildFilesChangedDelegate(int count);

        private event OnNotifyUser OnNotifyUserEvent;

        #endregion Events



        #region Methods

        #region GetDirectoryListing

        /// <summary>
        /// request is a route relative to NcaConfig.HttpLocalhostUri. Returns null on an empty or
        /// undeserializable response; exceptions from RequestGet propagate to the caller.
        /// </summary>
        private NcaDirectoryList GetDirectoryListing(string request, int startIndex, int endIndex, OnChildFilesChangedDelegate childFilesChanged) {
            // A startIndex equal to -1 selects fetch-all mode.
            int maxItems = -1;
            string func = String.Format("GetDirectoryListing({0})", request);

            const int rangeWindow = 10;
            // Fetch-all sends no range header, so the server decides the size of the first batch.
            // Otherwise one window is sent, for example the default 0 and 0 gives items=0-0, and
            // no further requests follow.
            var customHeaders = startIndex == maxItems ? null : NcaConnectUtil.GetCustomNcaRequestHeaderWithRangeSet(startIndex, endIndex);

            if (OnNotifyUserEvent != null) {
                OnNotifyUserEvent(String.Format(@"REQUEST: {0}-{1} {2}", startIndex, endIndex, request));
            }
            string response = this.Client.RequestGet(NcaConfig.HttpLocalhostUri, request, customHeaders);

            if (OnNotifyUserEvent != null) {
                OnNotifyUserEvent(@"RESPONSE: " + response);
            }

            if (String.IsNullOrEmpty(response)) {
                log.Error(func + " response should not be empty; request='" + request + "'");
                return null;
            }
            if (String.IsNullOrEmpty(response)) {
                log.Error(func + " scrubbedResponse should not be empty; response='" + response + "'");
                return null;
            }

            var directoryList = new NcaDirectoryList();
            directoryList = NcaJsonSerializer.DeserializeDirectory(response);

            if (directoryList == null) {
                return null;
            }

            // Notify user
            if (childFilesChanged != null) {
                childFilesChanged(directoryList.Items.Count);
            }

            // Example: Total 25 and a first batch of 10 requests items=10-20 (itemsToGet 10),
            // then, with 20 items, items=20-25 (itemsToGet 5). Each window's end equals the next
            // start, so any overlap is removed by AddIfNotContains.
            if (startIndex == maxItems) {
                // We need to download more until the total count is reached
                while (directoryList.Items.Count < directoryList.Total) {
                    var nextFiles = new NcaDirectoryList();

                    // Capped at the remaining count so the last window stops at Total.
                    int itemsToGet = Math.Min(rangeWindow, (int)(directoryList.Total - directoryList.Items.Count));

                    // Throwing new values in
                    response = this.Client.RequestGet(NcaConfig.HttpLocalhostUri, request,
                        NcaConnectUtil.GetCustomNcaRequestHeaderWithRangeSet(directoryList.Items.Count,
                            directoryList.Items.Count + itemsToGet));

                    nextFiles = NcaJsonSerializer.DeserializeDirectory(response);
                    // A batch that fails to parse ends the loop, returning what was gathered so
                    // far.
                    if (nextFiles == null || nextFiles.Items == null) {
                        break;
                    }

                    // Notify user
                    if (childFilesChanged != null) {
                        childFilesChanged(nextFiles.Items.Count);
                    }

                    // exitLoop if nothing was added and we are receiving same items all over
                    if (this.AddIfNotContains(nextFiles, directoryList) == 0) {
                        break;
                    }
                }
            }
            return directoryList;
        }

        /// <summary>
        /// Appends source items not already in destination, matching on Name and Path, and returns
        /// how many were added. Null lists are logged, asserted in debug builds, and give 0 with no
        /// change.
        /// </summary>
        private int AddIfNotContains(NcaDirectoryList source, NcaDirectoryList destination) {
            if (source == null || source.Items == null || destination == null || destination.Items == null) {
                string error = string.Format("source == null [{0}]; source.items == null [{1}]; destination == null [{2}]; destination.items == null [{3}];", source == null, source == null || source.Items == null, destination == null, destination == null || destination.Items == null);
                log.Error(error);
                Debug.Assert(false, error);
                return 0;
            }
            if (source.Items.Count == 0) {
                return 0;
            }

            // An empty destination takes every source item with no duplicate check; the count
            // returned equals the number added.
            if (destination.Items.Count == 0) {
                destination.Items.AddRange(source.Items);
                return destination.Items.Count;
            }

            // Lazy filter evaluated while AddRange runs, so each item is checked against
            // destination, including items just appended from this batch.
            IEnumerable<NcaDirectoryListItem> filterItemsToAdd = source.Items.Where(item => !Contains(destination, item));

            List<NcaDirectoryListItem> itemsInDestination = destination.Items;
            int currentCount = itemsInDestination.Count;
            if (filterItemsToAdd != null) {
                itemsInDestination.AddRange(filterItemsToAdd);
            }
            // The added count is how much destination grew.
            var itemsAdded = Math.Max(itemsInDestination.Count - currentCount, 0);

            return itemsAdded;
        }

        /// <summary>
        /// Null inputs are logged, asserted and then thrown as ArgumentNullException. Equality
        /// requires an ordinal match on both Name and Path.
        /// </summary>
        private bool Contains(NcaDirectoryList collection, NcaDirectoryListItem item) {
            if (collection == null || collection.Items == null || item == null) {
                string error = string.Format("collection == null [{0}]; collection.items == null [{1}]; item == null [{2}];", collection == null, collection == null || collection.Items == null, item == null);
                log.Error(error);
                Debug.Assert(false, error);
                throw new ArgumentNullException(error);
            }
            return collection.Items.Any(x => x.Name == item.Name && x.Path == item.Path);
        }

        #endregion GetDirectoryListing

        #region Upload pictures

        /// <summary>
        /// post_request is the full target URL and content the body; filePath goes in the
        /// X-File-Name header. Returns true only when the client returns the name Created (HTTP
        /// 201), compared case-insensitively; failures, timeouts and chunked replies give false.
        /// </summary>
        public bool UploadFile(string post_request, string content, string filePath) {
            var customHeaders = new Dictionary<string, string>();
            customHeaders.Add("X-File-Name", filePath);
            string responseString = this.Client.RequestPost(post_request, content, customHeaders);

            if (responseString.Equals(HttpStatusCode.Created.ToString(), StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            return false;
        }

        #endregion Upload pictures

        #region GetPeerDirectoryListing

        public NcaDirectoryList GetPeerDirectoryListing(string f_user_id, string f_uuid, string group = null,
            int startIndex = 0, int endIndex = 0, OnChildFilesChangedDelegate childFilesChanged = null) {
            if (group == null) {
                group = string.Empty;
            }

            // Example: user u, device d and no group give api/v1.0/users/u/devices/d/fs/Pictures
            // once the trailing '/' is trimmed; group 'Album/' gives .../fs/Pictures/Album.
            string peerPicturesRoute = NcaConnectConsts.HttpApitagBegin + f_user_id + NcaConnectConsts.HttpApiTagDevices +
                            f_uuid + NcaConnectConsts.HttpApiTagFsPicturesCaps;

            if (string.IsNullOrEmpty(group)) {
                peerPicturesRoute = peerPicturesRoute.TrimEnd('/');
            } else {
                // included '/' in the start index
                peerPicturesRoute += group.TrimEnd('/');
            }

            // request category listing
            return this.GetDirectoryListing(peerPicturesRoute, startIndex, endIndex, childFilesChanged);
        }

        #endregion GetPeerDirectoryListing

        #region GetPeerVideoDirectoryListing

        /// <summary>
        /// Same routing as the picture listing but under fs/Videos, and without a per-batch
        /// callback.
        /// </summary>
        public NcaDirectoryList GetPeerVideoDirectoryListing(string f_user_id, string f_uuid,
            string group = null, int startIndex = 0, int endIndex = 0) {
            if (group == null) {
                group = string.Empty;
            }

            string peerVideosRoute = NcaConnectConsts.HttpApitagBegin + f_user_id + NcaConnectConsts.HttpApiTagDevices +
                            f_uuid + NcaConnectConsts.HttpApiTagFsVideoCaps;

            if (string.IsNullOrEmpty(group)) {
                peerVideosRoute = peerVideosRoute.TrimEnd('/');
            } else {
                // included '/' in the start index
                peerVideosRoute += group.TrimEnd('/');
            }

            // request category listing
            return this.GetDirectoryListing(peerVideosRoute, startIndex, endIndex, null);
        }

        #endregion GetPeerVideoDirectoryListing

        #region GetPeerList

        /// <summary>
        /// Returns the raw body from the devices route; exceptions from RequestGet propagate to the
        /// caller.
        /// </summary>
        public string GetPeerList(string f_user_id) {
            string peerDevicesRoute = NcaConnectConsts.HttpApitagBegin + f_user_id + NcaConnectConsts.HttpApiTagGetDevices;

            // request category listing
            return this.Client.RequestGet(NcaConfig.HttpLocalhostUri, peerDevicesRoute);
        }

        #endregion GetPeerList

        #region DeleteMedia
        /// <summary>
        /// request is the full DELETE URL. Returns true only for an empty result, which the client
        /// returns for a chunked or empty reply; 'Failed: ' messages and the NoResponse timeout
        /// value give false.
        /// </summary>
        public bool DeleteMedia(string userID, string ncaUID, string request) {
            string responseString = this.Client.RequestDelete(request);

            if (string.IsNullOrEmpty(responseString)) {
                return true;
            }
            return false;
        }
        #endregion DeleteMedia

        #endregion Methods
    }
}
