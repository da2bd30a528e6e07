/*
 * Base for service authenticators. Subclasses supply login and the actual refresh, while this
 * class decides whether a refresh is needed and provides helpers for the callback URI, query
 * building and parsing form-encoded or URL replies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    internal abstract class ServiceAuthenticator : IServiceAuthenticator
    {
        public abstract Task<IServiceAuthenticationResult> LoginAndAuthorizeUserAsync(IServiceAuthenticationRequest request);
         
        public async Task<IServiceAuthenticationResult> RefreshTokenAsync(IRefreshTokenRequest request, bool forceRefresh = true)
        {
            IServiceAuthenticationResult result;

            // If no refresh is due, the current token is returned unchanged as a success without
            // calling the subclass.
            if (ShouldRefresh(request, forceRefresh))
            {
                result = await OnRefreshTokenAsync(request);
            }
            else
            {
                result = new ServiceAuthenticationResult
                             {
                                 IsSuccess = true,
                                 Token = request.Token
                             };
            }

            return result;
        }

        protected abstract Task<IServiceAuthenticationResult> OnRefreshTokenAsync(IRefreshTokenRequest request);

        /// <summary>
        /// A null or whitespace CallbackUri falls back to the app's own broker callback; any other
        /// value must parse as an absolute Uri.
        /// </summary>
        protected Uri GetCallbackUri(IServiceAuthenticationRequest request)
        {
            return string.IsNullOrWhiteSpace(request.CallbackUri)
                       ? WebAuthenticationBroker.GetCurrentApplicationCallbackUri()
                       : new Uri(request.CallbackUri);
        }

        /// <summary>
        /// Always adds a leading '&amp;' and escapes only the value: ("x=1", "y", "a b") gives
        /// "x=1&amp;y=a%20b".
        /// </summary>
        protected string AddQueryParameter(string query, string key, string value)
        {
            return string.Format("{0}&{1}={2}", query, key, Uri.EscapeDataString(value));
        }

        /// <summary>
        /// "cb?a=1&amp;b=x=y&amp;c" gives {a:"1", b:"x=y", c:""}; a repeated key keeps its last
        /// value.
        /// </summary>
        protected IDictionary<string, string> ParseResponse(string response)
        {
            var parameters = new Dictionary<string, string>();

            // extract querystring if available
            var index = response.IndexOf('?');
            if (index >= 0)
            {
                response = response.Remove(0, index + 1);
            }

            var options = response.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var row in options)
            {
                var rowData = row.Split(new[] { '=' }, 2);
                parameters[rowData[0]] = rowData.Length > 1 ? rowData[1] : string.Empty;
            }

            return parameters;
        }

        private bool ShouldRefresh(IRefreshTokenRequest request, bool forceRefresh)
        {
            if (!forceRefresh)
            {
                // The token is treated as valid until ten minutes before it expires: with
                // ExpiresIn 3600, it is refreshed once 3000 seconds have passed since Created.
                if (request.Token.Created.AddSeconds(request.Token.ExpiresIn - 60*10) > DateTime.UtcNow)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
