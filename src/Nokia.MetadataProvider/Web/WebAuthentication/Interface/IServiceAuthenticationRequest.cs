/*
 * Holds the URLs and credentials for a login flow: the request-token, login and access-token URLs,
 * a callback URI, and the API and secret keys.
 */
namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IServiceAuthenticationRequest
    {
        string RequestTokenUrl { get; set; }

        string LoginUrl { get; set; }

        string AccessTokenUrl { get; set; }

        string CallbackUri { get; set; }

        string ApiKey { get; set; }

        string SecretKey { get; set; }
    }
}
