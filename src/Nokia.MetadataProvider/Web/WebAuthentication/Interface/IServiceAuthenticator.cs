/*
 * Runs a login-and-authorize flow or a token refresh; forceRefresh defaults to true, so callers
 * must pass false to avoid forcing it.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IServiceAuthenticator
    {
        Task<IServiceAuthenticationResult> LoginAndAuthorizeUserAsync(IServiceAuthenticationRequest request);

        Task<IServiceAuthenticationResult> RefreshTokenAsync(IRefreshTokenRequest request, bool forceRefresh = true);
    }
}
