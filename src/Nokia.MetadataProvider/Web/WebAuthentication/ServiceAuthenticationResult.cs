/*
 * Result of a login or refresh: IsSuccess, StatusCode and ReasonPhrase report the outcome, and
 * Token is set on success.
 */
using System.Diagnostics.CodeAnalysis;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Not exported outside.")]
    internal class ServiceAuthenticationResult : IServiceAuthenticationResult
    {
        public OAuthToken Token { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
    }
}
