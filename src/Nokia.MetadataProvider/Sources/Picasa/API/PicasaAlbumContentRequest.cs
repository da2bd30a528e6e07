/*
 * Builds the feed request for one album of one user. The constructor checks its arguments, fills
 * the {userId} and {albumId} placeholders of the URL template through UrlSegments and sets
 * MaxImageWidth to 1600. When parameters are populated, that width is sent as imgmax.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class PicasaAlbumContentRequest : PicasaWebRequest 
    {
        private const string PicasaRequestUrl =
            "https://picasaweb.google.com/data/feed/api/user/{userId}/albumid/{albumId}?thumbsize=288,720";

        private const int DefaultMaxImageWidth = 1600;

        public int MaxImageWidth { set; get; }

        public PicasaAlbumContentRequest(string userId, string albumId, OAuthToken oauthToken)
            : base(PicasaRequestUrl, oauthToken)
        {
            Ensure.IsNotNull("oauthToken", oauthToken);
            Ensure.IsNotNullOrWhiteSpace("userId", userId);
            Ensure.IsNotNullOrWhiteSpace("albumId", albumId);

            UrlSegments.Add("userId", userId);
            UrlSegments.Add("albumId", albumId);
            MaxImageWidth = DefaultMaxImageWidth;
        }

        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            // MaxImageWidth is added as text, so the default gives imgmax "1600". A value changed
            // after construction is used if set before population.
            AddParameter("imgmax", MaxImageWidth.ToString());
        }
    }
}
