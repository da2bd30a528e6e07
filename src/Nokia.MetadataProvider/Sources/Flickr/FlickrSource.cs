/*
 * Presents a Flickr account as a media source. Login either restores an OAuth token from a
 * credential vault and checks it with the API, or runs the API's interactive login and saves the
 * result. Either way the token, user id and account name are kept on the instance, and later
 * requests read them, so they are null until a login succeeds. Browsing returns an
 * AsyncBatchEnumerator whose batch initializer picks Flickr calls by the kind of parent album.
 * Each raw API object is then turned into Media by CreateMediaFromSource, which also writes the
 * Path prefix that later marks an album as a photo set or a collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Credentials;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Flickr.API;
using Nokia.MetadataProvider.Sources.Flickr.Mappers;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr
{
    /// <summary>
    /// ID, CurrentAccountName and IsAvailable are inherited from MetadataSourceBase. Login and
    /// logout set and clear them here, and browsing reads ID as the Flickr user id.
    /// </summary>
    internal class FlickrSource : MetadataSourceBase
    {
        /// <summary>
        /// Number of items per batch in the enumerator. The batch initializer also sends it to
        /// Flickr as the per-page count and uses it to work out page numbers.
        /// </summary>
        private const int BatchSize = 100;
        /// <summary>
        /// Prefix that CreateMediaFromSource writes as "PhotoSet_&lt;title&gt;" into a set album's
        /// Path. IsPhotoSetAlbum compares only the text before the first underscore, so titles that
        /// contain underscores still match.
        /// </summary>
        private const string PhotoSetAlbumPath = "PhotoSet";
        private const string CollectionAlbumPath = "Collection";

        private readonly string _sourceName = "Flickr";
        /// <summary>
        /// Serves as both the root album's ID and its Path. IsRootAlbum recognises the root by ID
        /// only.
        /// </summary>
        private readonly string _rootAlbumId = "Flickr_RootAlbum";


        private IFlickrServiceApi _flickrApi;
        /// <summary>
        /// The constructor always replaces this initial vault with its vault argument.
        /// </summary>
        private ICredentialStorageProvider _vault = new CredentialsVault();
        /// <summary>
        /// Key under which the user name and token pair are saved, retrieved and deleted in the
        /// vault.
        /// </summary>
        private readonly string _vaultResource = "NokiaStudioFlickrCredentials";
        /// <summary>
        /// Set by either login path and cleared by logout. Requests that need user authorization
        /// (photos not in a set, collection info) are built with it.
        /// </summary>
        private OAuthToken _currentToken;

        #region collaborators
        private IMapper<FlickrPhoto, Item> _photoMapper;
        private IMapper<FlickrPhoto, Video> _videoMapper;
        private IMapper<FlickrPhotoSet, Album> _photoSetMapper;
        private IMapper<FlickrCollection, Album> _collectionMapper;
        #endregion

        /// <summary>
        /// Gets the earliest time where created time(s) can come from currently.
        /// Dates earlier than this are replaced by this instead
        /// </summary>
        public override DateTime MinimumDateTime
        {
            get { return new DateTime(1901, 12, 13); }
        }

        /// <summary>
        /// Gets type of the source
        /// </summary>
        public override SourceType SourceType { get { return SourceType.Flickr; } }

        /// <summary>
        /// Gets a value indicating whether the source requires login
        /// </summary>
        public override bool RequiresLogin { get { return true; } }

        /// <summary>
        /// Gets a value indicating whether Person tags are requested or not.
        /// </summary>
        internal bool ArePeopleTagsNeeded { get; set; }

        /// <summary>
        /// Constructs an instance of FlickrSource
        /// </summary>
        /// <param name="credentials"></param>
        public FlickrSource(SourceCredentials credentials)
            : this(new FlickrApi(credentials.ApiKey, credentials.AppSecret), new CredentialsVault())
        {
        }

        /// <summary>
        /// Constructs an instance. Used in unit tests
        /// </summary>
        /// <param name="flickrApi"></param>
        /// <param name="vault"></param>
        internal FlickrSource(IFlickrServiceApi flickrApi, ICredentialStorageProvider vault)
            : base(isInternetDependent: true)
        {
            Ensure.IsNotNull("flickrApi", flickrApi);
            Ensure.IsNotNull("vault", vault);

            _photoMapper = new PhotoMapper();
            _videoMapper = new VideoMapper();
            _photoSetMapper = new PhotoSetMapper(this);
            _collectionMapper = new CollectionMapper(this);

            _flickrApi = flickrApi;
            _vault = vault;
        }

        /// <summary>
        /// Tries to silently login to the service if the user has already
        /// logged in in the past.
        /// </summary>
        public async override Task<bool> InitializeAsync()
        {
            // Tries only the stored credentials and never shows UI. It returns false when nothing
            // is saved or the saved token fails TestLogin.
            return await LoginSilentlyAsync();
        }

        /// <summary>
        /// Constructs and shows a login UI allowing user to enter username
        /// and password.
        /// </summary>
        /// <returns>
        /// True if successful, false if not.
        /// </returns>
        protected override async Task<bool> LoginUIAsync()
        {
            return await LoginWithCredentialsAsync();
        }

        /// <summary>
        /// Logs out the current user from the service
        /// </summary>
        /// <returns>True if successful, false if not</returns>
        public override async Task<bool> LogoutAsync()
        {
            // Local state and the vault entry are cleared only when the API logout reports
            // success. On failure the token and saved credentials stay in place.
            var result = await _flickrApi.LogoutAsync();

            if (result)
            {
                DeleteCredentials();

                _currentToken = null;
                ID = null;
                CurrentAccountName = null;
                IsAvailable = false;
                return true;
            }

            return false;
        }

        protected override async Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, System.Threading.CancellationToken cancel = new System.Threading.CancellationToken())
        {
            // These three locals are captured by the batch initializer and carry over between its
            // calls on the same enumerator. The root listing's later phases depend on what earlier
            // batches recorded here.
            var totalPhotos = 0;
            var collectionsRetrieved = false;
            var collectionSets = new List<string>();
            var enumerator = new AsyncBatchEnumerator<Album, Media, object>(BatchSize)
            {
                BatchInitializer = async (parentAlbum, startIndex, endIndex) =>
                {
                    var children = new List<object>();
                    // Worked example: startIndex 100 and endIndex 199 give batchSize 100 and page
                    // ceil(200/100) = 2. For 0..99 the page is 1. This assumes batches start on
                    // multiples of their size.
                    var batchSize = endIndex - startIndex + 1;
                    var page = (int)Math.Ceiling((endIndex + 1.0) / batchSize);

                    if (IsRootAlbum(parentAlbum))
                    {
                        // Root phase one: the photos that belong to no photo set, one Flickr page
                        // per batch.
                        var currentPageResponse = await GetRootPhotos(page, batchSize);
                        if (currentPageResponse.IsSuccess)
                        {
                            children.AddRange(currentPageResponse.Photos.PhotoCollection);
                        }
                        else
                        {
                            // A failed request yields an empty batch, and the later phases for
                            // this batch are skipped.
                            return children;
                        }

                        // Throws if Total is not numeric. Only a positive count replaces the
                        // stored total, which GetRootPhotoSets later uses to offset its page.
                        var total = int.Parse(currentPageResponse.Photos.Total);
                        if (total > 0)
                        {
                            totalPhotos = total;
                        }

                        var retrievedPhotoCount = currentPageResponse.Photos.PhotoCollection.Count;

                        // overlay the collections on the root as well, once the photo listing has ended
                        if (retrievedPhotoCount == 0 && !collectionsRetrieved)
                        {
                            var collections = await GetRootCollections(batchSize);
                            children.AddRange(collections);
                            foreach (var c in collections)
                            {
                                // Records the titles of every set reachable through a collection,
                                // nested ones included. The root set listing then leaves out sets
                                // already shown under a collection.
                                collectionSets.AddRange(GetPhotoSetsInCollection(c));
                            }

                            collectionsRetrieved = true;
                        }
                        else if (retrievedPhotoCount < batchSize && !collectionsRetrieved)
                        {
                            // Pads the short last photo page with nulls so the batch still holds
                            // batchSize entries. CreateMediaFromSource turns each null into a null
                            // Media.
                            FillChildren(children, batchSize);
                        }

                        // retrieve the sets if photos have ended
                        if (retrievedPhotoCount == 0 && children.Count == 0 && collectionsRetrieved)
                        {
                            // Runs only on batches where the photo page was empty and no
                            // collections were added in this same batch, that is, after the
                            // collections batch.
                            var photosets = await GetRootPhotoSets(page, batchSize, totalPhotos);
                            foreach (var set in photosets)
                            {
                                if (!collectionSets.Contains(set.Title))
                                {
                                    children.Add(set);
                                }
                            }
                        }
                        else if (children.Count > 0 && collectionsRetrieved)
                        {
                            // Pads the batch that carries the collections. If there are more
                            // collections than batchSize, nothing is added.
                            FillChildren(children, batchSize);
                        }
                    }
                    else if (IsPhotoSetAlbum(parentAlbum))
                    {
                        // Photo set albums page straight through Flickr's set listing, using the
                        // same page number.
                        children.AddRange(await GetPhotoSetPhotos(parentAlbum, page, batchSize));
                    }
                    else if (IsCollectionAlbum(parentAlbum))
                    {
                        // Collection children are fetched in full on every batch and then sliced
                        // to this page on the client.
                        children.AddRange(await GetCollectionChildren(parentAlbum, page, batchSize));
                    }

                    return children;
                },
                CurrentAsyncGetter = CreateMediaFromSource
            };

            await enumerator.Initialize(album);
            return enumerator;
        }

        protected override async Task<Album> GetRootAlbumInternal()
        {
            // A new root album is built on each call, stamped with the current time. Its SourceID
            // is null until a login has set ID.
            return await Task.Run(() => new Album(this)
                {
                    Created = DateTime.Now,
                    SourceID = this.ID,
                    Path = _rootAlbumId,
                    Source = SourceType.Flickr,
                    ID = _rootAlbumId,
                    Title = _sourceName
                });
        }

        #region Login related (private)
        /// <summary>
        /// Try to silently login to Flickr using credentials in vault
        /// Does not invoke any UI operations.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoginSilentlyAsync()
        {
            string userName = null;
            OAuthToken token = null;

            // load credentials
            if (LoadCredentials(out userName, out token))
            {
                // Asks the API to confirm that the stored token is still valid. If it is not, the
                // vault entry is left as it was and false is returned.
                var testResult = await _flickrApi.TestLogin(new FlickrTestLoginRequest(token));

                if (testResult.IsSuccess)
                {
                    // login succeeded
                    _currentToken = token;
                    ID = testResult.User.Id;
                    CurrentAccountName = testResult.User.UserName;
                    IsAvailable = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Login to with full login dialog mumbo jumbo going.
        /// Shows a login dialog
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoginWithCredentialsAsync()
        {
            IServiceAuthenticationResult loginResult = await _flickrApi.LoginAsync();
            if (loginResult != null && loginResult.IsSuccess)
            {
                // login succeeded => update state and store received token
                SaveCredentials(loginResult.UserName, loginResult.Token);

                _currentToken = loginResult.Token;
                ID = loginResult.UserId;
                CurrentAccountName = loginResult.UserName;
                IsAvailable = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores given credentials in credentials storage provider
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        private void SaveCredentials(string userName, OAuthToken token)
        {
            // Token comes first and Secret second. LoadCredentials reads indexes 0 and 1 in that
            // same order.
            _vault.Save(_vaultResource, new Credentials.Credential() { UserName = userName, Tokens = { token.Token, token.Secret } });
        }

        /// <summary>
        /// Loads credentials from credentials provider, if exist.
        /// If user has not logged in, loads nulls instead.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private bool LoadCredentials(out string userName, out OAuthToken token)
        {
            userName = null;
            token = null;
            Credentials.Credential credentials = _vault.Retrieve(_vaultResource);

            if (credentials != null)
            {
                // Requires Tokens to hold at least two entries, as SaveCredentials writes them.
                token = new OAuthToken
                {
                    Token = credentials.Tokens[0],
                    Secret = credentials.Tokens[1]
                };

                userName = credentials.UserName;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes credentials
        /// </summary>
        private void DeleteCredentials()
        {
            _vault.Delete(_vaultResource);
        }
        #endregion

        #region Album related helpers (private)
        private bool IsRootAlbum(Album album)
        {
            return album != null && album.ID == this._rootAlbumId;
        }

        private bool IsPhotoSetAlbum(Album album)
        {
            // Example: the Path "PhotoSet_My_Trip" splits so that path[0] is "PhotoSet".
            var path = album.Path.Split('_');
            return album != null && path[0] == PhotoSetAlbumPath;
        }

        private bool IsCollectionAlbum(Album album)
        {
            var path = album.Path.Split('_');
            return album != null && path[0] == CollectionAlbumPath;
        }

        /// <summary>
        /// Fills the children list with empty items according to batch size
        /// </summary>
        /// <param name="children"></param>
        /// <param name="batchSize"></param>
        private void FillChildren(List<object> children, int batchSize)
        {
            // When children already hold batchSize or more entries, fillingSize is zero or
            // negative and the loop adds nothing.
            int fillingSize = batchSize - children.Count;
            for (int i = 0; i < fillingSize; i++)
            {
                children.Add(null);
            }
        }
        #endregion

        #region Flickr Api Helpers (private)
        private async Task<FlickrPhotosResponse> GetRootPhotos(int page, int batchSize)
        {
            FlickrPhotosResponse currentPageResponse;
            var getNotInSetRequest = new FlickrPhotosGetNotInSetRequest(this._currentToken);
            // Page and per-page values are sent as strings. The page number comes from the
            // enumerator's index arithmetic.
            getNotInSetRequest.PerPage = batchSize.ToString();
            getNotInSetRequest.Page = page.ToString();
            currentPageResponse = await this._flickrApi.PhotosGetNotInSet(getNotInSetRequest);
            return currentPageResponse;
        }

        private async Task<List<FlickrPhotoSet>> GetRootPhotoSets(int page, int batchSize, int totalPhotos)
        {
            // With 250 photos and batchSize 100, three pages hold photos. At page 5, setPage = 5 -
            // 3 - 1 = 1. The extra 1 skips the page used for collections.
            var pagesWithPhotosCount = (int)Math.Ceiling((double)totalPhotos / batchSize);
            var setPage = page - pagesWithPhotosCount - 1;
            FlickrPhotoSetsResponse setResponse;
            var photoSetsGetListRequest = new FlickrPhotoSetsGetListRequest();
            photoSetsGetListRequest.UserId = this.ID;
            photoSetsGetListRequest.PerPage = batchSize.ToString();
            photoSetsGetListRequest.Page = setPage.ToString();
            setResponse = await this._flickrApi.PhotoSetsGetList(photoSetsGetListRequest);
            // A failed request gives an empty list. The batch is then empty, not an error.
            return setResponse.IsSuccess ? setResponse.PhotoSets.PhotoSetCollection : new List<FlickrPhotoSet>();
        }

        private async Task<List<FlickrPhoto>> GetPhotoSetPhotos(Album album, int page, int batchSize)
        {
            FlickrPhotoSetResponse currentPageResponse;
            var photoSetsGetPhotosRequest = new FlickrPhotoSetsGetPhotosRequest();
            photoSetsGetPhotosRequest.PhotoSetId = album.ID;
            photoSetsGetPhotosRequest.PerPage = batchSize.ToString();
            photoSetsGetPhotosRequest.Page = page.ToString();
            currentPageResponse = await this._flickrApi.PhotoSetsGetPhotos(photoSetsGetPhotosRequest);
            // Pages within the set whose id is the album's ID. A failure yields an empty batch.
            return currentPageResponse.IsSuccess ? currentPageResponse.PhotoSet.PhotoCollection : new List<FlickrPhoto>();
        }

        private async Task<List<FlickrCollection>> GetRootCollections(int batchSize)
        {
            FlickrCollectionsResponse collectionResponse;
            var collectionsGetTreeRequest = new FlickrCollectionsGetTreeRequest();
            collectionsGetTreeRequest.UserId = this.ID;
            // Requests the whole collection tree in one call, with no paging, so every collection
            // is returned in a single batch.
            collectionResponse = await this._flickrApi.CollectionsGetTree(collectionsGetTreeRequest);
            return collectionResponse.IsSuccess ? collectionResponse.Collections.CollectionCollection : new List<FlickrCollection>();
        }

        private async Task<List<object>> GetCollectionChildren(Album album, int page, int batchSize)
        {
            var photos = new List<object>();
            FlickrCollectionsResponse collectionGetTreeResponse;
            var collectionGetTreeRequest = new FlickrCollectionsGetTreeRequest();
            collectionGetTreeRequest.UserId = this.ID;
            collectionGetTreeRequest.CollectionId = album.ID;
            collectionGetTreeResponse = await this._flickrApi.CollectionsGetTree(collectionGetTreeRequest);
            if (collectionGetTreeResponse.IsSuccess)
            {
                foreach (var c in collectionGetTreeResponse.Collections.CollectionCollection)
                {
                    // Inside the tree requested for album.ID, the entry whose title equals the
                    // album's title contributes its photo sets directly. Every other entry becomes
                    // a subcollection album.
                    if (c.Title == album.Title)
                    {
                        photos.AddRange(c.PhotoSetCollection);
                    }
                    else
                    {
                        photos.Add(c);
                    }
                }
            }

            // Photos placed directly in the collection come from a second, token-authorized call
            // and are listed after the sets and subcollections.
            var getInfoRequest = new FlickrCollectionsGetInfoRequest(this._currentToken);
            getInfoRequest.CollectionId = album.ID;
            FlickrCollectionResponse currentPageResponse;
            currentPageResponse = await this._flickrApi.CollectionsGetInfo(getInfoRequest);
            if (currentPageResponse.IsSuccess)
            {
                photos.AddRange(currentPageResponse.Collection.PhotoCollection);
            }

            // Client-side paging over the combined list. For page 2 with batch 100, it skips 100
            // and takes up to 100.
            return photos.Skip((page - 1) * batchSize).Take(batchSize).ToList();
        }

        private List<string> GetPhotoSetsInCollection(FlickrCollection collection)
        {
            var sets = new List<string>();
            // Recurses through nested collections and gathers set titles at every depth.
            sets.AddRange(collection.PhotoSetCollection.Select(s => s.Title));

            foreach (var col in collection.CollectionCollection)
            {
                sets.AddRange(GetPhotoSetsInCollection(col));
            }

            return sets;
        }

        private async Task<string[]> RetrievePeopleAsync(string photoId)
        {
            FlickrPeopleResponse response;

            var peopleRequest = new FlickrPhotosPeopleGetListRequest();
            peopleRequest.PhotoId = photoId;
            response = await _flickrApi.PhotosPeopleGetList(peopleRequest);

            // Returns null, not an empty array, when the request fails or lists no people.
            return response.IsSuccess && response.People.PersonCollection.Count > 0
                 ? response.People.PersonCollection.Select(p => p.Name).ToArray()
                 : null;
        }
        #endregion

        #region Mapping
        /// <summary>
        /// Creates a media item (Item, Album) from an API response object
        /// </summary>
        /// <param name="item">
        /// A <see cref="System.Object"/> representing an API response
        /// </param>
        /// <returns>
        /// A <see cref="Task{Media}"/> representing the asynchronous operation
        /// </returns>
        private async Task<Media> CreateMediaFromSource(object item)
        {
            Media media = null;

            // if item is from API Response
            if (item is FlickrPhoto)
            {
                FlickrPhoto photo = (FlickrPhoto)item;
                // if media is ready to display
                if (photo.IsMediaReady)
                {
                    // if item is a photo
                    if (photo.IsPhoto)
                    {
                        Item i = _photoMapper.Map(photo);
                        media = i;
                        if (this.ArePeopleTagsNeeded)
                        {
                            i.People = await this.RetrievePeopleAsync(photo.Id);
                        }
                    }
                    else if (photo.IsVideo)
                    {
                        FlickrSizesResponse vidResult;
                        var vidRequest = new FlickrPhotosGetSizesRequest();

                        vidRequest.PhotoId = photo.Id;
                        vidResult = await _flickrApi.PhotosGetSizes(vidRequest);

                        if (vidResult.IsSuccess)
                        {
                            // Only a video with a "Site MP4" size becomes Media. The video's Path
                            // is that size's source address rather than the photo mapper's output.
                            FlickrSize size = vidResult.Sizes["Site MP4"];
                            if (size != null)
                            {
                                Video video = _videoMapper.Map(photo);
                                media = video;
                                video.Path = size.Source;

                                if (this.ArePeopleTagsNeeded)
                                {
                                    video.People = await this.RetrievePeopleAsync(photo.Id);
                                }
                            }
                        }
                    }
                }
                // Media that is not ready yet is skipped
            }
            else if (item is FlickrPhotoSet)
            {
                FlickrPhotoSet set = (FlickrPhotoSet)item;
                media = this._photoSetMapper.Map(set);
                // This prefix format is what IsPhotoSetAlbum and IsCollectionAlbum later split on
                // to route child requests.
                media.Path = string.Format("{0}_{1}", PhotoSetAlbumPath, set.Title);
            }
            else if (item is FlickrCollection)
            {
                var collection = (FlickrCollection)item;
                media = this._collectionMapper.Map(collection);
                media.Path = string.Format("{0}_{1}", CollectionAlbumPath, collection.Title);
            }

            if (media != null)
            {
                // Every non-null result gets the same source type, the current user id and the
                // source name, whichever branch produced it.
                media.Source = SourceType.Flickr;
                media.SourceID = this.ID;
                media.SourceName = this._sourceName;
            }

            return media;
        }
        #endregion
    }
}
