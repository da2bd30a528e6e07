/*
 * Wraps a Facebook SDK client and the Windows web authentication broker so callers can run the
 * OAuth sign-in flow and then fetch Graph data as typed response objects. One FacebookClient,
 * built from the app id and secret, is shared by every call. ExchangeAccessToken stores the token
 * it receives on that client, so later requests for user, album, item or video data carry it only
 * once that exchange has run. Each fetch turns the raw response into a string and passes it
 * through one JSON helper that maps it onto the requested contract type.
 */
using Facebook;
using Nokia.MetadataProvider.Sources.Facebook.AlbumResponse;
using Nokia.MetadataProvider.Sources.Facebook.ItemResponse;
using Nokia.MetadataProvider.Sources.Facebook.VideoResponse;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;

namespace Nokia.MetadataProvider.Sources.Facebook
{
    public class FacebookApi : IFacebookApi
    {
        #region Fields

        /// <summary>
        /// Every method uses this client. Its AccessToken is set only by ExchangeAccessToken, so
        /// requests made before that call go out without the exchanged token.
        /// </summary>
        private FacebookClient _facebookSourceClient;

        #endregion Fields

        #region Constructors

        public FacebookApi(string appId, string appSecrete)
        {
            _facebookSourceClient = new FacebookClient()
            {
                AppId = appId,
                AppSecret = appSecrete
            };
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Authenticate request asyn
        /// </summary>
        public async Task<FacebookWebAuthenticationResult> AuthenticateAsync(WebAuthenticationOptions options, Uri requestUri, Uri callbackUri)
        {
            var result = new FacebookWebAuthenticationResult();
            WebAuthenticationResult webAuthResult = null;

            // Only the broker's response data and status are copied into the result. IsSuccess and
            // AccessToken stay unset here; ParseOAuthCallbackUrl fills those from the callback
            // URI.
            webAuthResult = await WebAuthenticationBroker.AuthenticateAsync(options, requestUri, callbackUri);
            result.ResponseData = webAuthResult.ResponseData;
            result.ResponseStatus = webAuthResult.ResponseStatus;
            return result;
        }

        /// <summary>
        /// Parse oauth callback url
        /// </summary>
        public FacebookWebAuthenticationResult ParseOAuthCallbackUrl(Uri uri)
        {
            var result = new FacebookWebAuthenticationResult();
            var fbResult = this._facebookSourceClient.ParseOAuthCallbackUrl(uri);
            result.IsSuccess = fbResult.IsSuccess;
            result.AccessToken = fbResult.AccessToken;
            return result;
        }

        /// <summary>
        /// Exchange access token
        /// </summary>
        public async Task<object> ExchangeAccessToken(string path)
        {
            var response = await this._facebookSourceClient.GetTaskAsync(path);
            var authorizationResult = Deserialize<FacebookAccessToken>(response.ToString());
            // Storing the token on the shared client is what authenticates the later GetTaskAsync
            // calls. The deserialized token object is also returned so the caller can keep it.
            _facebookSourceClient.AccessToken = authorizationResult.AccessToken;
            return authorizationResult;
        }

        /// <summary>
        /// Get user info
        /// </summary>
        public async Task<object> GetUserId(string userId)
        {
            var response = await this._facebookSourceClient.GetTaskAsync(userId);
            return Deserialize<FacebookAuthor>(response.ToString());
        }

        /// <summary>
        /// Get facebook source
        /// </summary>
        /// If the passed parameter is an Album should set to true and for item it should false.
        public async Task<object> GetRequest(string url, bool isAlbum)
        {
            object response = null;
            var responseString = await this._facebookSourceClient.GetTaskAsync(url);

            // The flag alone chooses the contract: true maps the JSON onto FacebookAlbumResponse,
            // false onto FacebookItemResponse. The response content itself is never inspected to
            // decide.
            if (isAlbum)
            {
                var albumResponse = Deserialize<FacebookAlbumResponse>(responseString.ToString());
                response = albumResponse;
            }
            else
            {
                var itemResponse = Deserialize<FacebookItemResponse>(responseString.ToString());
                response = itemResponse;
            }

            return response;
        }

        /// <summary>
        /// Fetch user cred to check if the token is valid for not
        /// </summary>
        public async Task<object> GetCredentials(string userId)
        {
            // Any failure here, whether a rejected token, a network error or a parse error,
            // returns null instead of throwing, so callers read null as unusable credentials.
            // GetUserId sends the same request but lets exceptions propagate.
            try
            {
                var response = await this._facebookSourceClient.GetTaskAsync(userId);
                return Deserialize<FacebookAuthor>(response.ToString());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Generate login url
        /// </summary>
        public System.Uri GetLoginUrl(object loginParameters)
        {
            return this._facebookSourceClient.GetLoginUrl(loginParameters);
        }

        /// <summary>
        /// Get logout url.
        /// </summary>
        public System.Uri GetLogOutUrl(object logoutParameters)
        {
            return this._facebookSourceClient.GetLogoutUrl(logoutParameters);
        }

        /// <summary>
        /// Get videos from path
        /// </summary>
        public async Task<object> GetVideosFromPath(string videoPath)
        {
            var response = await this._facebookSourceClient.GetTaskAsync(videoPath);
            return Deserialize<FacebookVideoResponse>(response.ToString());
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Deserialize json
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            // Encoding.Unicode produces UTF-16 little-endian bytes, which the serializer's JSON
            // reader detects and accepts. Members absent from the JSON keep their default values,
            // and malformed JSON makes ReadObject throw.
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }
        #endregion Private Methods
    }
}
