/*
 * Lists a Graph API account as a media source. The root is a synthesized album: its children are
 * the user's albums followed by the user's videos, and each album's children are its photos.
 * Sign-in, either silently from the saved token or through the login dialog, always ends in
 * SignInAsync, which sets ID, CurrentAccountName and IsAvailable and saves a long-lived token.
 * Every child list is fetched in full, page by page, by GetPagesAsync, and each raw Graph object
 * is turned into an Album, Item or Video by CreateMediaFromSource, which stamps it with the ID set
 * at sign-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Credentials;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Facebook.AlbumResponse;
using Nokia.MetadataProvider.Sources.Facebook.ItemResponse;
using Nokia.MetadataProvider.Sources.Facebook.VideoResponse;
using Windows.Security.Authentication.Web;

namespace Nokia.MetadataProvider.Sources.Facebook
{
    /// <summary>
    /// Facebook: the user's albums and their photos, and the user's videos, through the Graph API. Sign-in is the
    /// login dialog, whose short-lived token is exchanged for a long-lived one, saved in the credentials vault.
    /// </summary>
    internal class FacebookSource : MetadataSourceBase
    {
        #region " Members "

        /// <summary>
        /// Used when the caller gives no positive chunk size; it is sent as the limit of every page
        /// request.
        /// </summary>
        private const int DefaultPageSize = 25;
        /// <summary>
        /// Redirect target for both the login and logout dialogs: the dialog finishes when the
        /// browser reaches it, and after login its URL carries the token.
        /// </summary>
        private const string CallbackUrl = "https://www.facebook.com/connect/login_success.html";
        private readonly string _sourceName = "Facebook";
        /// <summary>
        /// Serves as both the ID and the Path of the synthesized root. GetChildrenInternal compares
        /// an album's ID against it to tell the root from a real album, and converted albums get it
        /// as their ParentId.
        /// </summary>
        private readonly string _rootAlbumId = "Facebook_RootAlbum";
        /// <summary>
        /// Key under which the long-lived token is saved, retrieved and deleted in the credentials
        /// vault.
        /// </summary>
        private readonly string _vaultResource = "NokiaStudioFacebookCredentials";

        private IFacebookApi _facebookApi;
        private ICredentialStorageProvider _vault;
        private string _appId;
        private string _appSecret;
        /// <summary>
        /// The long-lived token of the signed-in user, or null when signed out; LogoutAsync visits
        /// the logout page only when it is set.
        /// </summary>
        private string _currentToken;

        #endregion

        #region " Properties "

        /// <summary>
        /// Facebook does not allow dates before 1970.
        /// </summary>
        public override DateTime MinimumDateTime
        {
            get { return new DateTime(1970, 1, 1); }
        }

        public override SourceType SourceType
        {
            get { return SourceType.Facebook; }
        }

        public override bool RequiresLogin
        {
            get { return true; }
        }

        #endregion

        #region " Constructor "

        public FacebookSource(SourceCredentials credentials)
            : this(new FacebookApi(credentials.AppId, credentials.AppSecret), new CredentialsVault(), credentials)
        {
        }

        /// <summary>
        /// Lets the API client and vault be passed in. Both must be non-null, but the app ID and
        /// secret are copied as given and are only used later, in the login URL and in the token
        /// exchange.
        /// </summary>
        internal FacebookSource(IFacebookApi facebookApi, ICredentialStorageProvider vault, SourceCredentials credentials)
            : base(isInternetDependent: true)
        {
            Ensure.IsNotNull("facebookApi", facebookApi);
            Ensure.IsNotNull("vault", vault);

            this._facebookApi = facebookApi;
            this._vault = vault;
            this._appId = credentials.AppId;
            this._appSecret = credentials.AppSecret;
        }

        #endregion

        #region " Source Management Methods "

        /// <summary>
        /// Signs in silently with the saved token.
        /// </summary>
        public override async Task<bool> InitializeAsync()
        {
            // A null entry makes the result false with no network call. Otherwise the first saved
            // token goes through the same exchange as a fresh login, so a token the service
            // rejects also returns false.
            Credential saved = this._vault.Retrieve(this._vaultResource);
            return saved != null && await this.SignInAsync(saved.Tokens[0]);
        }

        /// <summary>
        /// Signs in with the login dialog.
        /// </summary>
        protected override async Task<bool> LoginUIAsync()
        {
            // Asks the dialog for a token directly rather than a code, with read access to photos
            // and videos.
            Uri loginUrl = this._facebookApi.GetLoginUrl(new
            {
                client_id = this._appId,
                redirect_uri = CallbackUrl,
                response_type = "token",
                scope = "user_photos,user_videos",
                display = "popup"
            });
            // Any status other than Success, such as the user cancelling, ends the login with
            // false before any parsing.
            FacebookWebAuthenticationResult dialog = await this._facebookApi.AuthenticateAsync(WebAuthenticationOptions.None, loginUrl, new Uri(CallbackUrl));
            if (dialog.ResponseStatus != WebAuthenticationStatus.Success)
            {
                return false;
            }

            // The final redirect URL holds the short-lived token; a failed parse and a failed
            // exchange both give false.
            FacebookWebAuthenticationResult callback = this._facebookApi.ParseOAuthCallbackUrl(new Uri(dialog.ResponseData));
            return callback.IsSuccess && await this.SignInAsync(callback.AccessToken);
        }

        /// <summary>
        /// Signs out through the logout page, and forgets the saved token.
        /// </summary>
        public override async Task<bool> LogoutAsync()
        {
            // Without a token there is no web session to end, so only the local state below is
            // cleared.
            if (this._currentToken != null)
            {
                Uri logoutUrl = this._facebookApi.GetLogOutUrl(new { next = CallbackUrl, access_token = this._currentToken });
                await this._facebookApi.AuthenticateAsync(WebAuthenticationOptions.None, logoutUrl, new Uri(CallbackUrl));
            }

            // Removing the saved token stops InitializeAsync from signing in silently afterwards.
            this._vault.Delete(this._vaultResource);
            this._currentToken = null;
            this.ID = null;
            this.CurrentAccountName = null;
            this.IsAvailable = false;
            return true;
        }

        #endregion

        #region " Media "

        /// <summary>
        /// Built locally with no request. SourceID is whatever ID holds at the time, which is null
        /// before any sign-in.
        /// </summary>
        protected override async Task<Album> GetRootAlbumInternal()
        {
            return new Album(this)
            {
                Created = DateTime.Now,
                SourceID = this.ID,
                Path = this._rootAlbumId,
                Source = SourceType.Facebook,
                ID = this._rootAlbumId,
                IsSynthesized = true,
                Title = this._sourceName
            };
        }

        /// <summary>
        /// The root holds the user's albums, then the user's videos; an album holds its photos. Each is read page by
        /// page (chunksize items a page, if given), following the response's cursors.
        /// </summary>
        protected override async Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            // For example, a chunksize of 0 or -1 gives requests of 25 items each.
            int pageSize = chunksize > 0 ? chunksize : DefaultPageSize;
            var enumerator = new AsyncEnumerator<Album, Media, object>()
            {
                Initializer = async a =>
                {
                    // Holds raw Graph objects of mixed types; CurrentGetter converts each one only
                    // when it is enumerated.
                    var children = new List<object>();
                    if (a.ID == this._rootAlbumId)
                    {
                        // Albums are added before videos, so in the root listing every album comes
                        // ahead of every video.
                        children.AddRange(await this.GetPagesAsync("me/albums", pageSize, cancel,
                            async path => { var page = (FacebookAlbumResponse)await this._facebookApi.GetRequest(path, true); return Tuple.Create(page.Data.Cast<object>(), page.Paging); }));
                        if (!onlyAlbums)
                        {
                            children.AddRange(await this.GetPagesAsync("me/videos", pageSize, cancel,
                                async path => { var page = (FacebookVideoResponse)await this._facebookApi.GetVideosFromPath(path); return Tuple.Create(page.Data.Cast<object>(), page.Paging); }));
                        }
                    }
                    else if (!onlyAlbums)
                    {
                        // Reached only for a non-root album when photos are wanted; with
                        // onlyAlbums such an album lists nothing.
                        children.AddRange(await this.GetPagesAsync(a.ID + "/photos", pageSize, cancel,
                            async path => { var page = (FacebookItemResponse)await this._facebookApi.GetRequest(path, false); return Tuple.Create(page.Data.Cast<object>(), page.Paging); }));
                    }

                    // Reports the total only after every page has been read, and before any child
                    // has been converted.
                    this.OnChildFilesChanged(children.Count);
                    return children;
                },
                CurrentGetter = this.CreateMediaFromSource
            };

            await enumerator.Initialize(album);
            return enumerator;
        }

        #endregion

        #region " Private Methods "

        /// <summary>
        /// Exchanges the token for a long-lived one, and with it reads the user; on success the source is available
        /// and the token saved.
        /// </summary>
        private async Task<bool> SignInAsync(string token)
        {
            try
            {
                // Sends the app ID, the secret and the given token, each URL-escaped. Both a fresh
                // dialog token and a saved long-lived token pass through here, and the token in
                // the reply is the one that gets kept.
                var longLived = (FacebookAccessToken)await this._facebookApi.ExchangeAccessToken(
                    "oauth/access_token?grant_type=fb_exchange_token&client_id=" + Uri.EscapeDataString(this._appId)
                    + "&client_secret=" + Uri.EscapeDataString(this._appSecret) + "&fb_exchange_token=" + Uri.EscapeDataString(token));
                // Reads the signed-in user for its ID and name; a null user counts as failure, and
                // nothing is saved.
                var user = (FacebookAuthor)await this._facebookApi.GetCredentials("me");
                if (user == null)
                {
                    return false;
                }

                // State changes only after both requests succeed, so a failed sign-in leaves the
                // earlier token, ID and availability as they were.
                this._vault.Save(this._vaultResource, new Credential { UserName = user.Name, Tokens = { longLived.AccessToken } });
                this._currentToken = longLived.AccessToken;
                this.ID = user.Id;
                this.CurrentAccountName = user.Name;
                this.IsAvailable = true;
                return true;
            }
            catch (Exception)
            {
                // An exception from either request, such as a network error or a rejected token,
                // is reported as a failed sign-in rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// All the pages of a Graph list: each request asks for the page after the previous page's cursor.
        /// </summary>
        private async Task<List<object>> GetPagesAsync(string path, int pageSize, CancellationToken cancel,
            Func<string, Task<Tuple<IEnumerable<object>, AlbumRootPaging>>> getPage)
        {
            var items = new List<object>();
            string after = null;
            do
            {
                // The first request is path?limit=25 and later ones append &after= with the
                // previous cursor, for example me/albums?limit=25 and then
                // me/albums?limit=25&after=<cursor>.
                var page = await getPage(path + "?limit=" + pageSize + (after == null ? string.Empty : "&after=" + Uri.EscapeDataString(after)));
                int count = items.Count;
                items.AddRange(page.Item1);
                // Paging stops when a page adds no items or has no paging or cursor. Cancellation
                // is checked only between pages, and it returns the items read so far rather than
                // throwing.
                after = items.Count > count && page.Item2 != null && page.Item2.Cursors != null ? page.Item2.Cursors.After : null;
            }
            while (after != null && !cancel.IsCancellationRequested);

            return items;
        }

        private static DateTime ParseDate(string graphDate)
        {
            DateTime date;
            // A null or unparsable date gives DateTime.MinValue.
            return DateTime.TryParse(graphDate, out date) ? date : DateTime.MinValue;
        }

        /// <summary>
        /// Dispatches on the runtime type. An object that is none of the three types yields null
        /// and gets no source fields.
        /// </summary>
        private Media CreateMediaFromSource(object item)
        {
            Media media = null;

            var album = item as FacebookData;
            var photo = item as FacebookPhoto;
            var video = item as FacebookVideo;
            if (album != null)
            {
                // An album's Path is its web link, and its parent is always the synthesized root.
                media = new Album(this)
                {
                    ID = album.Id,
                    Title = album.Name,
                    Count = album.Count,
                    Created = ParseDate(album.CreatedTime),
                    LastModified = ParseDate(album.UpdatedTime),
                    Path = album.Link,
                    ParentId = this._rootAlbumId
                };
            }
            else if (photo != null)
            {
                // The title falls back to the ID when the photo has no name; the full-size source
                // is used both as the path and as the large thumbnail.
                media = new Item
                {
                    ID = photo.Id,
                    Title = photo.Name ?? photo.Id,
                    Author = photo.From != null ? photo.From.Name : null,
                    Created = ParseDate(photo.CreatedTime),
                    LastModified = ParseDate(photo.UpdatedTime),
                    Width = photo.Width,
                    Height = photo.Height,
                    Path = photo.Source,
                    SmallThumbnailPath = photo.Picture,
                    LargeThumbnailPath = photo.Source
                };
            }
            else if (video != null)
            {
                // Takes its size from the last listed format; with no format list, or an empty
                // one, the width and height are 0.
                FacebookVideoFormat format = video.Format != null ? video.Format.LastOrDefault() : null;
                media = new Video
                {
                    ID = video.Id,
                    Title = video.Title ?? video.Description ?? video.Id,
                    Created = ParseDate(video.CreatedTime),
                    LastModified = ParseDate(video.UpdatedTime),
                    Duration = TimeSpan.FromSeconds(video.Length),
                    Width = format != null ? format.Width : 0,
                    Height = format != null ? format.Height : 0,
                    Path = video.Source,
                    SmallThumbnailPath = video.Picture,
                    LargeThumbnailPath = video.Picture
                };
            }

            if (media != null)
            {
                media.Source = SourceType.Facebook;
                media.SourceID = this.ID;
                media.SourceName = this._sourceName;
            }

            return media;
        }

        #endregion
    }
}
