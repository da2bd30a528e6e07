/*
 * Builds the request that deletes one photo from a Picasa Web Albums album. The user, album and
 * photo ids fill the URL template. The OAuth token goes to the base class, which sends it as the
 * access_token parameter.
 */
namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    using System.Collections.Generic;
    using Nokia.MetadataProvider.Web.WebService;
    using Nokia.MetadataProvider.Web.WebAuthentication;
    using Nokia.MetadataProvider.Common;
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PicasaDeletePhotoRequest : PicasaWebRequest
    {
        private const string PicasaRequestUrl = "https://picasaweb.google.com/data/entry/api/user/{userId}/albumid/{albumId}/photoid/{photoId}";

        public PicasaDeletePhotoRequest(string userId, string albumId, string photoId, OAuthToken oauthToken)
            : base(PicasaRequestUrl , oauthToken)
        {
            Ensure.IsNotNull("oauthToken", oauthToken);
            Ensure.IsNotNullOrWhiteSpace("userId", userId);
            Ensure.IsNotNullOrWhiteSpace("albumId", albumId);
            Ensure.IsNotNullOrWhiteSpace("photoId", photoId);

            // Each key matches a placeholder name in PicasaRequestUrl.
            this.UrlSegments.Add("userId", userId);
            this.UrlSegments.Add("albumId", albumId);
            this.UrlSegments.Add("photoId", photoId);
        }

        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            // If-Match * lets the delete go ahead whatever version the entry has now; no query
            // parameters are added beyond the token.
            this.Headers.Add("If-Match", "*");
        }
    }
}
