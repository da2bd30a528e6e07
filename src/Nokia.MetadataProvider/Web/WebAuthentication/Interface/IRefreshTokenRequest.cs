/*
 * Carries what a token refresh needs: the refresh URL, the current OAuthToken, and the API and
 * secret keys.
 */
using System.ComponentModel;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IRefreshTokenRequest
    {
        string RefreshTokenUrl { get; set; }

        OAuthToken Token { get; set; }

        string ApiKey { get; set; }

        string SecretKey { get; set; }
    }
}
