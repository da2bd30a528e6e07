using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.photosets.getList method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSetsGetListRequest : FlickrWebRequest
    {
        /// <summary>
        /// The user to get the photo sets of.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Number of photo sets to return per page.
        /// </summary>
        public string PerPage { get; set; }

        /// <summary>
        /// The page of results to return.
        /// </summary>
        public string Page { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrPhotoSetsGetListRequest class.
        /// </summary>
        public FlickrPhotoSetsGetListRequest() : base("flickr.photosets.getList", null)
        {
        }

        #region FlickrWebRequest Overrides
        /// <summary>
        /// Parameters go through AddParameter, not the passed dictionary. UserId is the logged-in
        /// user's id from FlickrSource; PerPage and Page are decimal strings, such as "100" and
        /// "3", with pages counted from 1.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            AddParameter("user_id", UserId);
            AddParameter("per_page", PerPage);
            AddParameter("page", Page);
        }
        #endregion
    }
}
