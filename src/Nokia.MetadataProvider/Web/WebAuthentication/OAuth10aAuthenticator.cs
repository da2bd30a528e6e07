/*
 * Signs a user in with the three-step OAuth 1.0a flow. It fetches a request token from the
 * service, shows the service's login page through WebAuthenticationBroker so the user can approve
 * it, and then trades the request token and the returned verifier for an access token. Both HTTP
 * calls go through the injected IWebServiceAccessor with OAuth10a signing, and their replies are
 * read with the base class's ParseResponse. A failed step returns an unsuccessful result with a
 * status and a reason instead of throwing. Token refresh is not supported.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebService;
using Nokia.MetadataProvider.Web.WebSerialization;
using Windows.Security.Authentication.Web;
using Windows.Security.Credentials;
using WebRequest = Nokia.MetadataProvider.Web.WebService.WebServiceRequest;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    internal class OAuth10aAuthenticator : ServiceAuthenticator
    {
        public IWebServiceAccessor WebServiceAccessor { get;  private set; }

        /// <summary>
        /// Uses a RestAccessor with a string serializer, so GetAsync&lt;string&gt; returns the raw
        /// form-encoded reply body for parsing.
        /// </summary>
        public OAuth10aAuthenticator()
            : this(new RestAccessor(new StringObjectSerializer()))
        {
        }

        public OAuth10aAuthenticator(IWebServiceAccessor webServiceAccessor)
        {
            Ensure.IsNotNull("webServiceAccessor", webServiceAccessor);

            WebServiceAccessor = webServiceAccessor;
        }

        public override async Task<IServiceAuthenticationResult> LoginAndAuthorizeUserAsync(IServiceAuthenticationRequest request)
        {
            IServiceAuthenticationResult authenticationResult;

            Debug.WriteLine(">>>>>> OAuthAuthenticator.LoginAndAuthorizeUserAsync");
            // Computed once and passed to both signed requests and to the broker, so all three use
            // the same callback.
            var callbackUri = GetCallbackUri(request);

            var requestTokenRequest = new WebRequest
                                          {
                                              RequestUrl = request.RequestTokenUrl,
                                              ApiKey = request.ApiKey,
                                              SecretKey = request.SecretKey,
                                              SignRequest = SignRequestType.OAuth10a,
                                              CallbackUri = callbackUri
                                          };

            // First step: the request is signed only with the consumer key and secret, because no
            // token exists yet.
            var requestTokenResponse = await WebServiceAccessor.GetAsync<string>(requestTokenRequest);
            if (!requestTokenResponse.IsSuccessStatusCode)
            {
                Debug.WriteLine(">>>>>> OAuthAuthenticator.LoginAndAuthorizeUserAsync - Request token failed");
                return new ServiceAuthenticationResult {IsSuccess = false, StatusCode = requestTokenResponse.StatusCode, ReasonPhrase = requestTokenResponse.ReasonPhrase };
            }

            // The body is unescaped as a whole before ParseResponse splits it on '&' and '='.
            var requestTokenResult = System.Uri.UnescapeDataString(requestTokenResponse.Content);
            var requestTokenParameters = ParseResponse(requestTokenResult);
            // Dictionary indexing throws KeyNotFoundException if the reply lacks this key or the
            // secret below.
            var oAuthToken = requestTokenParameters["oauth_token"];
            var oAuthTokenSecret = requestTokenParameters["oauth_token_secret"];

            // Build OAuth authorization url
            var loginUrl = string.Format(request.LoginUrl, oAuthToken);

            // Declared outside the try so the catch block can report the broker status when a
            // result was received. request.LoginUrl is used as a format string whose {0} receives
            // the request token.
            WebAuthenticationResult authorizeResult = null;

            try
            {
                // Show login page
                Debug.WriteLine(">>>>>> OAuthAuthenticator.LoginAndAuthorizeUserAsync - Authenticate OAuth authorization page: {0}, callback url: {1}", loginUrl, callbackUri);

                // Returns when the user finishes or cancels, or when the page navigates to
                // callbackUri.
                authorizeResult = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None, new System.Uri(loginUrl), callbackUri);


                Debug.WriteLine(">>>>>> OAuthAuthenticator.LoginAndAuthorizeUserAsync - OAuth check response status: {0}", authorizeResult.ResponseStatus);
                // If user chose to abort login/authorize, exit
                if (authorizeResult.ResponseStatus != WebAuthenticationStatus.Success)
                {
                    // The broker status enum, for example UserCancel, is cast to int and stored in
                    // StatusCode, which otherwise holds HTTP codes.
                    return new ServiceAuthenticationResult { IsSuccess = false, StatusCode = (int)authorizeResult.ResponseStatus, ReasonPhrase = authorizeResult.ResponseErrorDetail.ToString() };
                }
            }
            catch(System.Exception ex)
            {
                // If the broker threw, authorizeResult is still null, so the result has StatusCode
                // 0 and the exception message as its reason.
                return new ServiceAuthenticationResult { IsSuccess = false, StatusCode = authorizeResult != null ? (int)authorizeResult.ResponseStatus : 0, ReasonPhrase = authorizeResult != null ? authorizeResult.ResponseErrorDetail.ToString() : ex.Message };
            }

            // Parse OAuth data
            var authorizeResponseParameters = ParseResponse(authorizeResult.ResponseData);
            // ResponseData is the full callback URL, and ParseResponse drops everything up to '?'
            // before reading the verifier.
            var oAuthVerifier = authorizeResponseParameters["oauth_verifier"];

            // Second step: this request is signed with the request token and its secret, not just
            // the consumer keys.
            var accessTokenRequest = new WebServiceRequest
                                         {
                                             RequestUrl = request.AccessTokenUrl,
                                             ApiKey = request.ApiKey,
                                             SecretKey = request.SecretKey,
                                             SignRequest = SignRequestType.OAuth10a,
                                             CallbackUri = callbackUri,
                                             OAuthToken =
                                                 new OAuthToken
                                                     {
                                                         Token = oAuthToken,
                                                         Secret = oAuthTokenSecret
                                                     }
                                         };
            // The verifier is sent as an extra parameter of the signed request.
            accessTokenRequest.Parameters.Add("oauth_verifier", oAuthVerifier);

            var accessTokenResponse = await WebServiceAccessor.GetAsync<string>(accessTokenRequest);

            if (!accessTokenResponse.IsSuccessStatusCode)
            {
                Debug.WriteLine(">>>>>> OAuthAuthenticator.LoginAndAuthorizeUserAsync - accessTokenResponse failed: {0}",accessTokenResponse.StatusCode);
                return new ServiceAuthenticationResult { IsSuccess = false, StatusCode = accessTokenResponse.StatusCode, ReasonPhrase = accessTokenResponse.ReasonPhrase };
            }

            // Parsed the same way as the request-token reply, and missing keys throw in the same
            // way.
            var accessTokenResult = System.Uri.UnescapeDataString(accessTokenResponse.Content);
            var accessTokenParameters = ParseResponse(accessTokenResult);
            var oAuthAccessToken = accessTokenParameters["oauth_token"];
            var oAuthAccessTokenSecret = accessTokenParameters["oauth_token_secret"];

            Debug.WriteLine("<<<<<< OAuthAuthenticator.LoginAndAuthorizeUserAsync {0}", accessTokenResponse.ReasonPhrase);

            // IsSuccess is always true here, because every failure returned earlier; the username
            // and user_nsid keys must also be present.
            authenticationResult = new ServiceAuthenticationResult
                                       {
                                           IsSuccess = accessTokenResponse.IsSuccessStatusCode, 
                                           StatusCode = accessTokenResponse.StatusCode,
                                           UserName = accessTokenParameters["username"],
                                           UserId = accessTokenParameters["user_nsid"],
                                           Token = new OAuthToken
                                                          {
                                                              Token = oAuthAccessToken, 
                                                              Secret = oAuthAccessTokenSecret
                                                          }
                                       };

            return authenticationResult;
        }

        /// <summary>
        /// The method contains no await, so the exception below is stored in the returned task and
        /// rethrown when the caller awaits it.
        /// </summary>
        protected override async Task<IServiceAuthenticationResult> OnRefreshTokenAsync(IRefreshTokenRequest request)
        {
            Debug.WriteLine(">>>>>> OAuthAuthenticator.OnRefreshTokenAsync");

            throw new System.NotSupportedException("OAuth 1.0a refresh token functionality is not needed at this time.");
        }
    }
}
