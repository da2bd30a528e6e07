using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr collection entities containing other Flickr collections.
    /// </summary>
    [XmlRoot(ElementName = "collections")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollections
    {
        #region Constant and Creation
        /// <summary>
        /// Creates a new instance of the FlickrCollections class.
        /// </summary>
        public FlickrCollections()
        {
            // Starts empty so callers can iterate CollectionCollection without a null check when
            // the response holds no "collection" elements.
            CollectionCollection = new List<FlickrCollection>();
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets a list of collections within of the current collection.
        /// </summary>
        [XmlElement(ElementName = "collection")]
        public List<FlickrCollection> CollectionCollection { get; set; }
        #endregion
    }
}
