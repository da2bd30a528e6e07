/*
 * Holds one SkyDrive session through a lazily created shared instance. Silent and interactive
 * sign-in both go through the Live auth client into Connect, which on a connected result builds
 * the request queue and reads the account name from "me". Every metadata read goes through
 * GetAlbumMetadata, which awaits the queue's GET and returns its Result; the other getters build a
 * path on it and pick fields from the dynamic reply. Sign-in has to succeed before any read,
 * because only Connect sets the queue and Logout clears it.
 */
namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Live;
    using Nokia.MetadataProvider.Common;
    using Nokia.MetadataProvider.Metadata;

    /// <summary>
    /// SkyDrive access over the Live SDK: signs in with <see cref="LiveAuthClient"/> and sends its GETs through
    /// <see cref="SkyDriveAccessQueue"/>, which the source's mappers use too.
    /// </summary>
    internal sealed class SkyDriveAccessBehavior : ISkyDriveAccessBehavior
    {
        /// <summary>
        /// The same permission list is requested by both the silent and the interactive sign-in.
        /// </summary>
        private static readonly string[] Scopes = new[] { "wl.signin", "wl.basic", "wl.skydrive", "wl.photos" };
        private static SkyDriveAccessBehavior _instance;
        private readonly LiveAuthClient _authClient = new LiveAuthClient();

        private SkyDriveAccessBehavior()
        {
            CanLogout = true;
        }

        public static SkyDriveAccessBehavior Instance
        {
            // Created on first access and reused afterwards; the private constructor allows no
            // other instance.
            get { return _instance ?? (_instance = new SkyDriveAccessBehavior()); }
        }

        public event EventHandler<EventArgs<int>> GetChildFilesChanged;

        public bool CanLogout { get; set; }

        public bool IsLoggingIn { get; set; }

        public bool RequiresLogin
        {
            get { return true; }
        }

        public string CurrentAccountName { get; set; }

        /// <summary>
        /// The queue of the signed-in session; null until sign-in.
        /// </summary>
        internal SkyDriveAccessQueue Queue { get; private set; }

        public async Task<bool> InitializeAsync()
        {
            // Silent sign-in: the auth client reports whether an earlier session can be restored,
            // and Connect turns that into the result.
            return await Connect(await _authClient.InitializeAsync(Scopes));
        }

        public async Task<bool> LoginUIAsync()
        {
            // True only while the interactive sign-in runs; the finally clears it even when
            // LoginAsync throws.
            IsLoggingIn = true;
            try
            {
                return await Connect(await _authClient.LoginAsync(Scopes));
            }
            finally
            {
                IsLoggingIn = false;
            }
        }

        public bool Login()
        {
            // Runs the silent sign-in on a pool thread and blocks the caller until it completes.
            return Task.Run(() => InitializeAsync()).Result;
        }

        public bool Logout()
        {
            _authClient.Logout();
            // Without a queue, no read can be sent until Connect runs again.
            Queue = null;
            CurrentAccountName = null;
            return true;
        }

        public async Task<IDictionary<string, object>> GetAlbumMetadata(string path)
        {
            // Queue is null before sign-in, so this must follow a successful Connect; the GET
            // result is unwrapped and returned as a dictionary.
            return (await Queue.GetAsync(path, CancellationToken.None)).Result;
        }

        /// <summary>
        /// The number of items in the SkyDrive root.
        /// </summary>
        public async Task<int> GetFilesCount()
        {
            dynamic root = await GetAlbumMetadata("me/skydrive/");
            // A root reply without a count gives 0.
            return root.count ?? 0;
        }

        /// <summary>
        /// A page of the album's children (folders and albums only, if asked), newest or oldest first.
        /// </summary>
        public async Task<object> GetChildrenMetadata(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            // Example: ID "folder.abc/", newest first, offset 20, itemCount 10, onlyAlbums gives
            // "folder.abc/files?sort_by=updated&sort_order=descending&offset=20&limit=10&filter=folders,albums";
            // an itemCount of 0 or less leaves out the limit.
            string path = album.ID.TrimEnd('/') + "/files?sort_by=updated&sort_order=" + (newestFirst ? "descending" : "ascending")
                + "&offset=" + startOffset + (itemCount > 0 ? "&limit=" + itemCount : string.Empty) + (onlyAlbums ? "&filter=folders,albums" : string.Empty);
            dynamic page = (await Queue.GetAsync(path, cancel)).Result;
            // A reply without a data field counts as an empty page.
            List<object> children = page.data ?? new List<object>();
            // Listeners get the number of children on this page after each fetch.
            GetChildFilesChanged?.Invoke(this, new EventArgs<int>(children.Count));
            return children;
        }

        public async Task<object> GetPeopleTagsMetadata(string itemID)
        {
            dynamic tags = await GetAlbumMetadata(itemID + "/tags");
            return tags.data;
        }

        /// <summary>
        /// The current URL of the item's file, of its screen-size image or of its thumbnail.
        /// </summary>
        public async Task<string> GetFreshUrl(string itemId, FileType filetype)
        {
            dynamic item = await GetAlbumMetadata(itemId);
            switch (filetype)
            {
                case FileType.Thumbnail:
                    return item.picture;
                case FileType.ScreenSize:
                    // Screen size uses the first entry of images when there is one, otherwise the
                    // item's own source.
                    return item.images != null && item.images.Count > 0 ? item.images[0].source : item.source;
                default:
                    return item.source;
            }
        }

        public async Task<object> GetMetadataWithStreams(string url)
        {
            return await GetAlbumMetadata(url);
        }

        public async Task<object> GetVideoInformation(string id)
        {
            return await GetAlbumMetadata(id);
        }

        private async Task<bool> Connect(LiveLoginResult result)
        {
            // Any status other than Connected leaves the queue and account name unchanged and
            // reports failure.
            if (result.Status != LiveConnectSessionStatus.Connected)
            {
                return false;
            }
            // The queue has to exist before the "me" read below, since that read goes through it.
            Queue = new SkyDriveAccessQueue(new LiveConnectClient(result.Session));
            try
            {
                dynamic me = await GetAlbumMetadata("me");
                // The account name is the name field of the "me" reply.
                CurrentAccountName = me.name;
                return true;
            }
            catch (LiveConnectException)
            {
                // the session is no longer valid: forget it, so that the next sign-in asks again
                Logout();
                return false;
            }
        }
    }
}
