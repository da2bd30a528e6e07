using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the collections.getInfo method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollectionsGetInfoRequest : FlickrWebRequest
    {
        /// <summary>
        /// The ID of the collection to fetch information for.
        /// </summary>
        public string CollectionId { get; set; }

        /// <summary>
        /// Initializes a new instance of the FlickrCollectionsGetInfoRequest class.
        /// </summary>
        /// <param name="oauthToken">OAuthToken for authenticated requests.</param>
        public FlickrCollectionsGetInfoRequest(OAuthToken oauthToken) : base("flickr.collections.getInfo", oauthToken)
        {
        }
        #region FlickrWebRequest Overrides
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
            // The parameters argument is not used here; AddParameter writes into Parameters, the
            // same dictionary PopulateParameters passes in. A null CollectionId adds no
            // collection_id at all.
            AddParameter("collection_id", CollectionId);
        }
        #endregion
    }
}
