using System;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;

namespace Nokia.MetadataProvider.Sources.Facebook
{
    /// <summary>
    /// Provides Facebook Api methods. 
    /// https://developers.facebook.com/docs/graph-api
    /// </summary>
    public interface IFacebookApi
    {
        /// <summary>
        /// Launches Facebook OAuth user agent. 
        /// </summary>
        /// <param name="options">Web authentication options.</param>
        /// <param name="requestUri">Uri to be navigated in user agent.</param>
        /// <param name="callbackUri">Expected return uri when navigated via request uri.</param>
        /// <returns>Web authentication result object.</returns>
        Task<FacebookWebAuthenticationResult> AuthenticateAsync(WebAuthenticationOptions options, Uri requestUri, Uri callbackUri);

        /// <summary>
        /// Builds the same result type AuthenticateAsync returns, from a callback URI.
        /// </summary>
        FacebookWebAuthenticationResult ParseOAuthCallbackUrl(Uri uri);

        /// <summary>
        /// These calls return untyped objects, so callers must cast or inspect the result.
        /// </summary>
        Task<object> ExchangeAccessToken(string path);

        Task<object> GetUserId(string userId);

        Task<object> GetRequest(string url, bool isAlbum);

        Task<object> GetCredentials(string userId);

        /// <summary>
        /// Parameters are untyped here, so the implementation decides which members they need.
        /// </summary>
        Uri GetLoginUrl(object loginParameters);

        Uri GetLogOutUrl(object logoutParameters);

        Task<object> GetVideosFromPath(string videoPath);
    }
}
