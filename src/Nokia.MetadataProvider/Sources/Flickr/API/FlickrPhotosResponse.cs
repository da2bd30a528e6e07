using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for a Flickr photo list.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotosResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the photos element.
        /// </summary>
        [XmlElement(ElementName = "photos")]
        public FlickrPhotos Photos { get; set; }
    }
}
