using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.photos.getSizes method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotosGetSizesRequest : FlickrWebRequest
    {
        /// <summary>
        /// The photo or video to get the sizes of.
        /// </summary>
        public string PhotoId { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrPhotosGetSizesRequest class.
        /// </summary>
        public FlickrPhotosGetSizesRequest() : base("flickr.photos.getSizes", null)
        {
        }

        #region FlickrWebRequest Overrides
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            // FlickrSource sends this only for videos, to find the "Site MP4" size whose Source
            // URL becomes the video path.
            AddParameter("photo_id", PhotoId);
        }
        #endregion
    }
}
