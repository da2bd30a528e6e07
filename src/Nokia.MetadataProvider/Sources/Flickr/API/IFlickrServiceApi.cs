/*
 * Declares the asynchronous Flickr calls. Each query method takes one typed request object and
 * returns a task of a matching typed response, while LoginAsync yields an authentication result
 * and LogoutAsync reports its outcome as a bool.
 */
namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    using System.Threading.Tasks;
    using Nokia.MetadataProvider.Web.WebAuthentication;

    public interface IFlickrServiceApi
    {
        Task<FlickrPeopleResponse> PhotosPeopleGetList(FlickrPhotosPeopleGetListRequest flickrPhotosPeopleGetListRequest);

        Task<FlickrCollectionResponse> CollectionsGetInfo(FlickrCollectionsGetInfoRequest flickrCollectionsGetInfoRequest);

        Task<FlickrCollectionsResponse> CollectionsGetTree(FlickrCollectionsGetTreeRequest flickrCollectionsGetTreeRequest);

        Task<FlickrPhotoSetResponse> PhotoSetsGetPhotos(FlickrPhotoSetsGetPhotosRequest flickrPhotoSetsGetPhotosRequest);

        Task<FlickrPhotoSetsResponse> PhotoSetsGetList(FlickrPhotoSetsGetListRequest flickrPhotoSetsGetListRequest);

        Task<FlickrPhotosResponse> PhotosGetNotInSet(FlickrPhotosGetNotInSetRequest flickrPhotosGetNotInSetRequest);

        /// <summary>
        /// Returns IServiceAuthenticationResult, so callers read IsSuccess, Token and user identity
        /// the same way as for other services.
        /// </summary>
        Task<IServiceAuthenticationResult> LoginAsync();

        Task<FlickrUserResponse> TestLogin(FlickrTestLoginRequest flickrTestLoginRequest);

        Task<FlickrSizesResponse> PhotosGetSizes(FlickrPhotosGetSizesRequest flickrPhotosGetSizesRequest);

        Task<bool> LogoutAsync();
    }
}
