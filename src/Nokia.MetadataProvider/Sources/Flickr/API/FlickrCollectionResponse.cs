using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for a Flickr collection.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollectionResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the collection response container element.
        /// </summary>
        [XmlElement(ElementName = "collection")]
        public FlickrCollection Collection { get; set; }
    }
}
