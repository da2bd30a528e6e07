using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.photos.getNotInSet method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotosGetNotInSetRequest : FlickrWebRequest
    {
        /// <summary>
        /// Number of photos to return per page.
        /// </summary>
        public string PerPage { get; set; }

        /// <summary>
        /// The page of results to return.
        /// </summary>
        public string Page { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrPhotosGetNotInSetRequest class.
        /// </summary>
        /// <param name="oauthToken">OAuthToken for authenticated requests.</param>
        public FlickrPhotosGetNotInSetRequest(OAuthToken oauthToken) : base("flickr.photos.getNotInSet", oauthToken)
        {
        }

        #region FlickrWebRequest Overrides
        /// <summary>
        /// Needs the token from the constructor because it lists the logged-in user's own photos
        /// that are in no set. Page counts from 1.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            AddParameter("per_page", PerPage);
            AddParameter("page", Page);
            AddParameter("extras", FlickrExtras.PhotoListExtras.ToString());
        }
        #endregion
    }
}
