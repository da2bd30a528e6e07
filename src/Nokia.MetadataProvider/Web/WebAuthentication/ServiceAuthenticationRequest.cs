/*
 * Carries the endpoints, callback and client credentials that the login flow reads to build its
 * popup and token requests.
 */
namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    internal class ServiceAuthenticationRequest : IServiceAuthenticationRequest
    {
        #region IServiceAuthenticationRequest

        public string RequestTokenUrl { get; set; }
        public string LoginUrl { get; set; }
        public string AccessTokenUrl { get; set; }
        public string CallbackUri { get; set; }
        public string ApiKey { get; set; }
        public string SecretKey { get; set; }

        #endregion
    }
}
