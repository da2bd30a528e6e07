/*
 * Declares asynchronous Picasa calls: login, token refresh from an existing OAuthToken, user info,
 * root and per-album content listings, and photo deletion reported as a bool.
 */
using Nokia.MetadataProvider.Web.WebAuthentication;
using System.Threading.Tasks;
namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    internal interface IPicasaApi
    {
        Task<IServiceAuthenticationResult> LoginAsync();
        Task<IServiceAuthenticationResult> RefreshTokenAsync(OAuthToken token);
        Task<PicasaUserInfoResponse> UserInfo(PicasaUserInfoRequest request);
        Task<PicasaContentResponse> GetRootAlbums(PicasaRootAlbumsRequest request);
        Task<PicasaContentResponse> GetAlbumContents(PicasaAlbumContentRequest request);
        Task<bool> DeletePhoto(PicasaDeletePhotoRequest request);
    }
}
