using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for the sizes of a Flickr photo or video.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrSizesResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the sizes element.
        /// </summary>
        [XmlElement(ElementName = "sizes")]
        public FlickrSizes Sizes { get; set; }
    }
}
