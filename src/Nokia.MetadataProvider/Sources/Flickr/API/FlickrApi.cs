/*
 * Wraps the Flickr web API. LoginAsync hands the request-token, authorize and access-token
 * endpoints to an OAuth 1.0a authenticator for the three-step sign-in. Each typed method forwards
 * its request object to SendAsync with the matching response type. SendAsync stamps the app's key
 * and secret onto the request, builds its parameters and fetches the XML reply as that type. A
 * single authenticator and a single REST accessor are created per instance and shared by every
 * call.
 */
namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    using System;
    using System.Threading.Tasks;
    using Nokia.MetadataProvider.Web.WebAuthentication;
    using Nokia.MetadataProvider.Web.WebSerialization;
    using Nokia.MetadataProvider.Web.WebService;

    /// <summary>
    /// The Flickr API: sign-in with OAuth 1.0a, and the REST methods, each sent through <see cref="RestAccessor"/>
    /// with the app's key and secret and its XML reply read into the typed response. A call that fails comes back as
    /// a response with the failure status.
    /// </summary>
    internal class FlickrApi : IFlickrServiceApi
    {
        private const string RequestTokenUrl = "https://www.flickr.com/services/oauth/request_token";
        /// <summary>
        /// The {0} placeholder takes the request token, and perms=read limits the grant to read
        /// access.
        /// </summary>
        private const string LoginUrl = "https://www.flickr.com/services/oauth/authorize?oauth_token={0}&perms=read";
        private const string AccessTokenUrl = "https://www.flickr.com/services/oauth/access_token";

        private readonly string _apiKey;
        private readonly string _secret;
        private readonly IServiceAuthenticator _authenticator = new OAuth10aAuthenticator();
        /// <summary>
        /// The accessor deserializes replies with the XML serializer, matching the XmlRoot "rsp"
        /// response contracts.
        /// </summary>
        private readonly IWebServiceAccessor _webServiceAccessor = new RestAccessor(new XmlObjectSerializer());

        public FlickrApi(string apiKey, string secret)
        {
            _apiKey = apiKey;
            _secret = secret;
        }

        /// <summary>
        /// Creates a new authentication request on each call, carrying the three endpoints and the
        /// app's key and secret.
        /// </summary>
        public Task<IServiceAuthenticationResult> LoginAsync()
        {
            return _authenticator.LoginAndAuthorizeUserAsync(new ServiceAuthenticationRequest
            {
                RequestTokenUrl = RequestTokenUrl,
                LoginUrl = LoginUrl,
                AccessTokenUrl = AccessTokenUrl,
                ApiKey = _apiKey,
                SecretKey = _secret
            });
        }

        /// <summary>
        /// OAuth 1.0a tokens are not revoked: signing out is forgetting them, which the source does.
        /// </summary>
        public Task<bool> LogoutAsync()
        {
            return Task.FromResult(true);
        }

        public Task<FlickrUserResponse> TestLogin(FlickrTestLoginRequest flickrTestLoginRequest)
        {
            return SendAsync<FlickrUserResponse>(flickrTestLoginRequest);
        }

        public Task<FlickrPeopleResponse> PhotosPeopleGetList(FlickrPhotosPeopleGetListRequest flickrPhotosPeopleGetListRequest)
        {
            return SendAsync<FlickrPeopleResponse>(flickrPhotosPeopleGetListRequest);
        }

        public Task<FlickrCollectionResponse> CollectionsGetInfo(FlickrCollectionsGetInfoRequest flickrCollectionsGetInfoRequest)
        {
            return SendAsync<FlickrCollectionResponse>(flickrCollectionsGetInfoRequest);
        }

        public Task<FlickrCollectionsResponse> CollectionsGetTree(FlickrCollectionsGetTreeRequest flickrCollectionsGetTreeRequest)
        {
            return SendAsync<FlickrCollectionsResponse>(flickrCollectionsGetTreeRequest);
        }

        public Task<FlickrPhotoSetResponse> PhotoSetsGetPhotos(FlickrPhotoSetsGetPhotosRequest flickrPhotoSetsGetPhotosRequest)
        {
            return SendAsync<FlickrPhotoSetResponse>(flickrPhotoSetsGetPhotosRequest);
        }

        public Task<FlickrPhotoSetsResponse> PhotoSetsGetList(FlickrPhotoSetsGetListRequest flickrPhotoSetsGetListRequest)
        {
            return SendAsync<FlickrPhotoSetsResponse>(flickrPhotoSetsGetListRequest);
        }

        public Task<FlickrPhotosResponse> PhotosGetNotInSet(FlickrPhotosGetNotInSetRequest flickrPhotosGetNotInSetRequest)
        {
            return SendAsync<FlickrPhotosResponse>(flickrPhotosGetNotInSetRequest);
        }

        public Task<FlickrSizesResponse> PhotosGetSizes(FlickrPhotosGetSizesRequest flickrPhotosGetSizesRequest)
        {
            return SendAsync<FlickrSizesResponse>(flickrPhotosGetSizesRequest);
        }

        /// <summary>
        /// The key and secret are set before PopulateParameters runs, so the parameters it builds
        /// can include them. The constraint new() lets a failure reply be created for any response
        /// type.
        /// </summary>
        private async Task<T> SendAsync<T>(FlickrWebRequest request) where T : FlickrWebResponse, new()
        {
            request.ApiKey = _apiKey;
            request.SecretKey = _secret;
            request.PopulateParameters();

            IWebServiceResponse<T> response = null;
            try
            {
                // Any exception from the request or the deserialization is swallowed, leaving
                // response null.
                response = await _webServiceAccessor.GetAsync<T>(request);
            }
            catch (Exception)
            {
                // the reply was not Flickr's XML
            }

            // A thrown call, a null response and an empty body all end the same way, so callers
            // check Status rather than catching exceptions or testing for null.
            return response != null && response.Content != null
                ? response.Content
                : new T { Status = FlickrWebResponse.FailStatus };
        }
    }
}
