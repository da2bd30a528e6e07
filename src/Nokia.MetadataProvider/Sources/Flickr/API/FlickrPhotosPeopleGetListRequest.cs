using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.photos.people.getList method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotosPeopleGetListRequest : FlickrWebRequest
    {
        /// <summary>
        /// The photo to get the people of.
        /// </summary>
        public string PhotoId { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrPhotosPeopleGetListRequest class.
        /// </summary>
        public FlickrPhotosPeopleGetListRequest() : base("flickr.photos.people.getList", null)
        {
        }

        #region FlickrWebRequest Overrides
        /// <summary>
        /// FlickrSource sends this once for each photo or video when people tags are requested, so
        /// it adds one call per item.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            AddParameter("photo_id", PhotoId);
        }
        #endregion
    }
}
