/*
 * Builds the feed request for a user's top-level listing from a URL template with one {userId}
 * placeholder. The constructor validates the token and user id, then fills that segment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{    
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class PicasaRootAlbumsRequest : PicasaWebRequest
    {
        private const string PicasaRequestUrl = "https://picasaweb.google.com/data/feed/api/user/{userId}";

        public PicasaRootAlbumsRequest(string userId, OAuthToken oauthToken) : base(PicasaRequestUrl, oauthToken)
        {
            Ensure.IsNotNull("oauthToken", oauthToken);
            Ensure.IsNotNullOrWhiteSpace("userId", userId);

            UrlSegments.Add("userId", userId);
        }

        /// <summary>
        /// No query parameters are added for this request.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
        }
    }
}
