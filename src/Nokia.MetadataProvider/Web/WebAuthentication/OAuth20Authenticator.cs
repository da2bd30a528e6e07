/*
 * Signs a user in through the OAuth 2.0 authorization-code flow and refreshes the tokens it gets
 * back. LoginAndAuthorizeUserAsync opens the Windows web authentication broker on the login URL,
 * reads the returned authorization code, then posts that code to the token endpoint through
 * WebServiceAccessor. OnRefreshTokenAsync posts a refresh_token grant the same way. Both paths map
 * the JSON body, read into OAuth20TokenResponse, onto an OAuthToken stamped with the current UTC
 * time. Non-success statuses come back as results with IsSuccess false, carrying a status code and
 * reason instead of a token.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebService;
using Nokia.MetadataProvider.Web.WebSerialization;
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    internal class OAuth20Authenticator : ServiceAuthenticator
    {
        /// <summary>
        /// Carries out both token-endpoint POSTs and deserializes their bodies; the second
        /// constructor lets callers supply a different HTTP layer.
        /// </summary>
        public IWebServiceAccessor WebServiceAccessor { get; private set; }

        public OAuth20Authenticator() : this(new RestAccessor(new JsonObjectSerializer())) { }

        public OAuth20Authenticator(IWebServiceAccessor webServiceAccessor)
        {
            // Rejecting a null accessor here lets both flows dereference WebServiceAccessor
            // without further checks.
            Ensure.IsNotNull("webServiceAccessor", webServiceAccessor);
            this.WebServiceAccessor = webServiceAccessor;
        }

        #region OAuth20 Authorize

        public async override Task<IServiceAuthenticationResult> LoginAndAuthorizeUserAsync(IServiceAuthenticationRequest request)
        {
            // One callback URI serves as the broker's end URI and as redirect_uri in both the
            // popup and the code exchange, because OAuth 2.0 requires the exchange to repeat the
            // redirect_uri of the authorization request.
            var callbackUri = GetCallbackUri(request);
            var popupUri = AddQueryParameter(request.LoginUrl, "client_id", request.ApiKey);
            popupUri = AddQueryParameter(popupUri, "redirect_uri", callbackUri.AbsoluteUri);

            // The broker shows the sign-in page and completes once the browser navigates to
            // callbackUri; on success ResponseData holds that final address.
            var webAuthResult = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None,
                new Uri(popupUri), callbackUri);

            // A cancelled sign-in or an HTTP error ends the flow here: the broker status enum,
            // cast to int, becomes StatusCode, and the error detail becomes ReasonPhrase.
            if (webAuthResult.ResponseStatus != WebAuthenticationStatus.Success)
            {
                return new ServiceAuthenticationResult()
                {
                    IsSuccess = false,
                    StatusCode = (int)webAuthResult.ResponseStatus,
                    ReasonPhrase = webAuthResult.ResponseErrorDetail.ToString()
                };
            }

            // The authorization code comes back as a parameter on the redirect address, so it is
            // read from the parsed key/value pairs.
            var kvps = ParseResponse(webAuthResult.ResponseData);
            string code = kvps["code"];

            // Signing is turned off because the client credentials travel as plain parameters
            // below.
            var requestTokenRequest = new WebServiceRequest
            {
                RequestUrl = request.AccessTokenUrl,
                ApiKey = request.ApiKey,
                SecretKey = request.SecretKey,
                SignRequest = SignRequestType.None,
                CallbackUri = callbackUri,
            };

            requestTokenRequest.Parameters.Add("client_id", request.ApiKey);
            requestTokenRequest.Parameters.Add("client_secret", request.SecretKey);
            requestTokenRequest.Parameters.Add("redirect_uri", callbackUri.AbsoluteUri);
            requestTokenRequest.Parameters.Add("code", code);
            // The authorization_code grant tells the token endpoint to swap the one-time code for
            // an access token.
            requestTokenRequest.Parameters.Add("grant_type", "authorization_code");

            var res = await WebServiceAccessor.PostAsync<OAuth20TokenResponse>(requestTokenRequest);
            if (!res.IsSuccessStatusCode)
            {
                return new ServiceAuthenticationResult() { IsSuccess = false, StatusCode = res.StatusCode, ReasonPhrase = res.ReasonPhrase };
            }

            var tok = res.Content;

            // Example: an expires_in of "3600" gives ExpiresIn 3600, and an absent expires_in
            // gives 0; IsSuccess is true here because failures returned above.
            var authRes = new ServiceAuthenticationResult()
            {
                IsSuccess = res.IsSuccessStatusCode,
                StatusCode = res.StatusCode,
                Token = new OAuthToken()
                {
                    Token = tok.AccessToken,
                    Refresh = tok.RefreshToken,
                    Created = DateTime.UtcNow,
                    ExpiresIn = tok.ExpiresIn == null ? 0 : Int32.Parse(tok.ExpiresIn)
                }
            };

            return authRes;
        }
        #endregion

        /// <summary>
        /// Refresh hook of ServiceAuthenticator: it exchanges the stored refresh token for a new
        /// access token without user interaction.
        /// </summary>
        protected async override Task<IServiceAuthenticationResult> OnRefreshTokenAsync(IRefreshTokenRequest request)
        {
            var requestTokenRequest = new WebServiceRequest
            {
                RequestUrl = request.RefreshTokenUrl,
                SignRequest = SignRequestType.None
            };

            // request.Token must be non-null, since its Refresh value is the credential being
            // exchanged.
            requestTokenRequest.Parameters.Add("refresh_token", request.Token.Refresh);
            requestTokenRequest.Parameters.Add("client_id", request.ApiKey);
            requestTokenRequest.Parameters.Add("client_secret", request.SecretKey);
            requestTokenRequest.Parameters.Add("grant_type", "refresh_token");

            var res = await WebServiceAccessor.PostAsync<OAuth20TokenResponse>(requestTokenRequest);
            if (!res.IsSuccessStatusCode)
            {
                return new ServiceAuthenticationResult() { IsSuccess = false, StatusCode = res.StatusCode, ReasonPhrase = res.ReasonPhrase };
            }

            var tok = res.Content;

            var authRes = new ServiceAuthenticationResult()
            {
                IsSuccess = res.IsSuccessStatusCode,
                StatusCode = res.StatusCode,
                Token = new OAuthToken()
                {
                    Token = tok.AccessToken,
                    Refresh = tok.RefreshToken ?? request.Token.Refresh,
                    Created = DateTime.UtcNow,
                    ExpiresIn = tok.ExpiresIn == null ? 0 : Int32.Parse(tok.ExpiresIn)
                }
            };

            return authRes;
        }
    }

    /// <summary>
    /// Data-contract names bind these properties to the snake_case fields of the token endpoint's
    /// JSON.
    /// </summary>
    [DataContract]
    internal class OAuth20TokenResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }
        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }
        /// <summary>
        /// Held as a string and parsed into an int when the OAuthToken is built.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public string ExpiresIn { get; set; }
        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }
        [DataMember(Name = "id_token")]
        public string IdToken { get; set; }
    }
}
