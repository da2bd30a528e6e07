/*
 * Carries the endpoint, the current token and the client credentials for a refresh call.
 */
namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    internal class RefreshTokenRequest : IRefreshTokenRequest
    {
        public string RefreshTokenUrl { get; set; }
        public OAuthToken Token { get; set; }
        public string ApiKey { get; set; }
        public string SecretKey { get; set; }
    }
}
