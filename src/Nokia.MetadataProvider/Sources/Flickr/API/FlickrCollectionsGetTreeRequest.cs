using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the collections.getTree method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollectionsGetTreeRequest : FlickrWebRequest
    {
        /// <summary>
        /// The ID of the collection to fetch the tree for, defaults to the root collection.
        /// </summary>
        public string CollectionId { get; set; }

        /// <summary>
        /// The user ID to fetch a collection tree for.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrCollectionsGetTreeRequest class.
        /// </summary>
        public FlickrCollectionsGetTreeRequest() : base("flickr.collections.getTree", null)
        {
            // Set to "0" so collection_id is sent by default. AddParameter skips only null, so
            // setting CollectionId to null is the only way to leave it out.
            CollectionId = "0";
        }
        #region FlickrWebRequest Overrides
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            // Null values are skipped, so a request with no UserId sends only method, api_key and
            // collection_id. Because the base constructor gets no token, the request stays
            // unsigned and api_key is added.
            AddParameter("collection_id", CollectionId);
            AddParameter("user_id", UserId);
        }
        #endregion
    }
}
