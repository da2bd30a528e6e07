using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.photosets.getPhotos method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSetsGetPhotosRequest : FlickrWebRequest
    {
        /// <summary>
        /// The photo set to get the photos of.
        /// </summary>
        public string PhotoSetId { get; set; }

        /// <summary>
        /// Number of photos to return per page.
        /// </summary>
        public string PerPage { get; set; }

        /// <summary>
        /// The page of results to return.
        /// </summary>
        public string Page { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrPhotoSetsGetPhotosRequest class.
        /// </summary>
        public FlickrPhotoSetsGetPhotosRequest() : base("flickr.photosets.getPhotos", null)
        {
        }

        #region FlickrWebRequest Overrides
        /// <summary>
        /// Page counts from 1 and is computed by FlickrSource from the batch indices. PerPage is
        /// the batch size.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            AddParameter("photoset_id", PhotoSetId);
            AddParameter("per_page", PerPage);
            AddParameter("page", Page);
            // Uses the same extras as the not-in-set listing, so both photo lists carry the fields
            // the shared photo mapper reads.
            AddParameter("extras", FlickrExtras.PhotoListExtras.ToString());
        }
        #endregion
    }
}
