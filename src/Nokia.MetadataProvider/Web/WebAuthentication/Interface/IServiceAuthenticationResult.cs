/*
 * Outcome of a login or refresh: the token and user identity, an IsSuccess flag, and a status code
 * with its reason phrase.
 */
namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IServiceAuthenticationResult
    {
        OAuthToken Token { get; set; }

        string UserName { get; set; }

        string UserId { get; set; }

        bool IsSuccess { get; set; }

        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }
    }
}
