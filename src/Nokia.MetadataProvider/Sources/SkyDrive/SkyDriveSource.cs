using Microsoft.Live;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        private ISkyDriveAccessBehavior _accessBehavior;

        internal const string SkyDriveSourceName = "SkyDrive";
        private const string SkyDriveRootPath = "me/skydrive/";
        private const string AlbumsRootPath = "me/albums/";

        private const string SkyDriveCameraRollPath = "me/skydrive/camera_roll";

        public override bool CanLogout
        {
            get
            {
                return _accessBehavior.CanLogout;
            }
        }

        public bool IsLoggingIn
        {
            get
            {
                return _accessBehavior.IsLoggingIn;
            }
        }

        public override bool RequiresLogin
        {
            get { return true; }
        }

        public override SourceType SourceType
        {
            get { return SourceType.SkyDrive; }
        }

        internal bool ArePeopleTagsNeeded { get; set; }

        public override DateTime MinimumDateTime
        {
            get { return DateTime.MinValue; }
        }

        public SkyDriveSource()
            : this(SkyDriveAccessBehavior.Instance)
        {
        }

        public SkyDriveSource(ISkyDriveAccessBehavior accessBehavior)
            : base(true)
        {
            Ensure.IsNotNull("accessBehavior", accessBehavior);

            this._accessBehavior = accessBehavior;

            this._accessBehavior.GetChildFilesChanged -= _accessBehavior_GetChildFilesChanged;
            this._accessBehavior.GetChildFilesChanged += _accessBehavior_GetChildFilesChanged;
        }

#if PHOTO_METADATA_AGENT // another app's versions (an account and breadcrumb model that exists nowhere): the Albums and Availability parts implement these members
        protected async override Task<Album> GetRootAlbumInternal()
        {
            this.EnsureLoggedIn();
            return await GetAlbumById(SkyDriveRootPath);
        }

        protected async override Task<List<Album>> GetRootAlbumsInternal()
        {
            this.EnsureLoggedIn();
            List<Album> albums = await GetRootAlbumSubItems(false, 0, MetadataSourceBase.MaxItemsToRetrieve);
            return albums.OfType<Album>().ToList();
        }

        protected async override Task<Album> GetCameraRollInternal()
        {
            this.EnsureLoggedIn();

            try
            {
                SkyDriveObject skyDriveObject = await this._accessBehavior.GetObjectById(SkyDriveCameraRollPath);

                return ((SkyDriveAlbum)skyDriveObject).ToAlbum();
            }
            catch (LiveConnectException ex)
            {
                StaticEventsSource.Instance.RaiseRetrieveFailedEvent(this.GetCurrentAccount(), ex.ErrorCode, ex.Message);
                throw;
            }
        }

        protected async override Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, 
            bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            this.EnsureLoggedIn();

            List<Task<Media>> childMedia = new List<Task<Media>>();

            ParentItem parentItem = (ParentItem)album;

            if (parentItem.Name != null)
            {
                // If we already have the parent item name then we can get the child contents
                await WalkTreeToBuildBreadCrumb(parentItem);
                Breadcrumb parentBreadcrumb = (Breadcrumb)parentItem.Breadcrumb;
                List<SkyDriveObject> childItemsFromSource = await RetrieveChildItems(parentBreadcrumb, newestFirst, startOffset, itemCount, cancel);

                // Convert the SkyDrive item into the correct metadata object
                IEnumerable<Task<Media>> children = childItemsFromSource
                    .Select(item => item.ConvertToMedia(onlyAlbums));

                return children;
            }

            // If parent item does not have the name then the Parent might be referring to 
            // something like "me/albums" or "me/skydrive". Then we probably need to prepare 
            // the metadata of these child objects. Add them in Fetch if not already added.
            SkyDriveObject obj = await this._accessBehavior.GetObjectById(parentItem.Id);
            Breadcrumb breadCrumb = new Breadcrumb(parentItem.Id);

            if (obj == null)
            {
                return childMedia; 
            }

            obj.Breadcrumb = breadCrumb;

            childMedia.Add(obj.ConvertToMedia(onlyAlbums));

            return childMedia;
        }

        #region Login

        public async override Task<bool> InitializeAsync()
        {
            this.RaiseProgressChangesEvent();

            LoginResult loginInBackground = this._accessBehavior.TryLoginInBackground();
            LoginResult findResultAsync = await LoginAccountPage.FindResultAsync(loginInBackground); 	// note this although it looks weird it might involve webaccess

            return findResultAsync.IsSuccess;
        }


        protected async override Task<bool> LoginUIAsync()
        {
            AccountSearchResult accountSearchResult =
                await this.FindAccount(this.RootPageAddess, AccountState.LoggedOut);

            if (accountSearchResult != null)
            {
                this.SetCurrentAccount(accountSearchResult.Account);
                int? key = accountSearchResult.Account.Key;
                MetadataLogger.LogSignal("A100449-LoginStart", key.HasValue ? key.GetValueOrDefault() : 0);

                this.RaiseProgressChangesEvent();
                LoginResult loginInBackground = this._accessBehavior.TryLoginInBackground();
                LoginResult findResultAsync = await LoginAccountPage.FindResultAsync(loginInBackground); 	// note this although it looks weird it might involve webaccess

                this.RaiseProgressChangesEventWithDelay();
                key = accountSearchResult.Account.Key;
                MetadataLogger.LogSignal("A100449-LoginResult", key.HasValue ? key.GetValueOrDefault() : 0);

                return findResultAsync.IsSuccess;
            }

            LoginResult loginInUI = await this.LoginInUI(this.AccountSearchPageAdress);

            return loginInUI != null && loginInUI.IsSuccess;
        }

        public async Task<bool> LoginAsyncDeprecated()
        {
            this.EnsureLoggedOut();
            this.RaiseProgressChangesEvent();
            LoginResult loginInBackground = this._accessBehavior.TryLoginInBackground();
            this.RaiseProgressChangesEventWithDelay();

            return (await LoginAccountPage.FindResultAsync(
                loginInBackground == null || !loginInBackground.IsSuccess ? await this.LoginInUI(this.AccountSearchPageAdress) : loginInBackground)).IsSuccess;
        }

        #endregion Login

        #region Retrieve metadata

        public async override Task<bool> LogoutAsync()
        {
            this.EnsureLoggedIn();
            AccountState result = await this._accessBehavior.LogoutFromMSLive();

            if (result != AccountState.Invalid)
            {
                this.RaiseProgressChangesEvent();
                this.RaiseLogoutCompletedEvent(result == AccountState.LoggedOut);
                this.SetCurrentAccount(null);
            }


            return result == AccountState.LoggedOut;
        }

        public async override Task<int> GetFilesCount()
        {
            int filesCount;

            HttpClient httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip });

            using (httpClient)
            {
                try
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", await this._accessBehavior.AccessToken());
 
                    String responseString = await httpClient.GetStringAsync(new Uri(String.Format("https://api.onedrive.com/v1.0/drive/special/photos")));

                    filesCount = (int)Windows.Data.Json.JsonObject.Parse(responseString).GetNamedObject("folder").GetNamedNumber("childCount");
                }
                catch (HttpRequestException ex)
                {
                    if (ex.InnerException is WebException)
                    {
                        if (((WebException)ex.InnerException).Response is HttpWebResponse)
                        {
                            StaticEventsSource.Instance.RaiseRetrieveFailedEvent(this.GetCurrentAccount(), ((int)(((WebException)ex.InnerException).Response as HttpWebResponse).StatusCode), ex.Message);
                        }
                        else
                        {
                            StaticEventsSource.Instance.RaiseRetrieveFailedEvent(this.GetCurrentAccount(), ((int)((WebException)ex.InnerException).Status), ex.Message);
                        }
                    }
                    else
                    {
                        StaticEventsSource.Instance.RaiseRetrieveFailedEvent(this.GetCurrentAccount(), 0, ex.Message);
                    }

                    throw;
                }
            }

            return filesCount;
        }

        #endregion
#endif
    }
}
