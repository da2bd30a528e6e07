using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
     /// <summary>
    /// Represents an web response for Flickr collections.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollectionsResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the collections container element.
        /// </summary>
        [XmlElement(ElementName = "collections")]
        public FlickrCollections Collections { get; set; }
    }
}
