using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for the photos of a Flickr photo set.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSetResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the photoset element.
        /// </summary>
        [XmlElement(ElementName = "photoset")]
        public FlickrPhotoSet PhotoSet { get; set; }
    }
}
