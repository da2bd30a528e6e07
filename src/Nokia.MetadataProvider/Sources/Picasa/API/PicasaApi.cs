namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    using System;
    using System.Threading.Tasks;
    using Nokia.MetadataProvider.Web.WebAuthentication;
    using Nokia.MetadataProvider.Web.WebSerialization;
    using Nokia.MetadataProvider.Web.WebService;

    /// <summary>
    /// The Picasa Web Albums API: Google sign-in and token refresh with OAuth 2.0, the user's profile (JSON) and the
    /// album feeds (Atom XML), each request populating its parameters before it is sent through <see cref="RestAccessor"/>.
    /// A call that fails comes back as null.
    /// </summary>
    internal class PicasaApi : IPicasaApi
    {
        private const string Scopes = "https://picasaweb.google.com/data/ https://www.googleapis.com/auth/userinfo.profile";
        /// <summary>
        /// The scopes are space-separated, so the list is escaped before it goes into the query
        /// string; each space becomes %20.
        /// </summary>
        private static readonly string LoginUrl = "https://accounts.google.com/o/oauth2/auth?response_type=code&scope=" + Uri.EscapeDataString(Scopes);
        private const string TokenUrl = "https://accounts.google.com/o/oauth2/token";

        private readonly string _apiKey;
        private readonly string _appSecret;
        private readonly IServiceAuthenticator _authenticator = new OAuth20Authenticator();
        /// <summary>
        /// There is one accessor per reply format: JSON for the profile, Atom XML for the album
        /// feeds, and plain string for deletes, where only the status code is used.
        /// </summary>
        private readonly IWebServiceAccessor _jsonAccessor = new RestAccessor(new JsonObjectSerializer());
        private readonly IWebServiceAccessor _xmlAccessor = new RestAccessor(new XmlObjectSerializer());
        private readonly IWebServiceAccessor _stringAccessor = new RestAccessor(new StringObjectSerializer());

        public PicasaApi(string apiKey, string appSecret)
        {
            _apiKey = apiKey;
            _appSecret = appSecret;
        }

        public Task<IServiceAuthenticationResult> LoginAsync()
        {
            return _authenticator.LoginAndAuthorizeUserAsync(new ServiceAuthenticationRequest
            {
                LoginUrl = LoginUrl,
                AccessTokenUrl = TokenUrl,
                ApiKey = _apiKey,
                SecretKey = _appSecret
            });
        }

        /// <summary>
        /// Refreshes the access token when it has expired (or is about to); else it is kept.
        /// </summary>
        public async Task<IServiceAuthenticationResult> RefreshTokenAsync(OAuthToken token)
        {
            try
            {
                return await _authenticator.RefreshTokenAsync(new RefreshTokenRequest
                {
                    RefreshTokenUrl = TokenUrl,
                    Token = token,
                    ApiKey = _apiKey,
                    SecretKey = _appSecret
                }, false);
            }
            catch (Exception)
            {
                // Any exception during the refresh becomes an unsuccessful result, so callers only
                // need to check IsSuccess.
                return new ServiceAuthenticationResult { IsSuccess = false };
            }
        }

        public Task<PicasaUserInfoResponse> UserInfo(PicasaUserInfoRequest request)
        {
            return GetAsync<PicasaUserInfoResponse>(_jsonAccessor, request);
        }

        public Task<PicasaContentResponse> GetRootAlbums(PicasaRootAlbumsRequest request)
        {
            return GetAsync<PicasaContentResponse>(_xmlAccessor, request);
        }

        public Task<PicasaContentResponse> GetAlbumContents(PicasaAlbumContentRequest request)
        {
            return GetAsync<PicasaContentResponse>(_xmlAccessor, request);
        }

        /// <summary>
        /// Deletes the photo's entry (DELETE, If-Match: *).
        /// </summary>
        public async Task<bool> DeletePhoto(PicasaDeletePhotoRequest request)
        {
            // Parameters are populated outside the try, so an exception here reaches the caller
            // instead of becoming false.
            request.PopulateParameters();
            try
            {
                IWebServiceResponse<string> response = await _stringAccessor.DeleteAsync<string>(request);
                // A non-success status gives false, the same as an exception.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The class constraint lets the method return null for a failed call.
        /// </summary>
        private static async Task<T> GetAsync<T>(IWebServiceAccessor accessor, PicasaWebRequest request) where T : class
        {
            // As in DeletePhoto, a failure while populating parameters is not caught and
            // propagates; only the request and the reading of its reply turn into null.
            request.PopulateParameters();
            try
            {
                IWebServiceResponse<T> response = await accessor.GetAsync<T>(request);
                // A missing response is reported the same way as a failed one, with null.
                return response != null ? response.Content : null;
            }
            catch (Exception)
            {
                // the reply was not in the expected form (an error page)
                return null;
            }
        }
    }
}
