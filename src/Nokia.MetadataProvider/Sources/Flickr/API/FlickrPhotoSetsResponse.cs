using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for Flickr photo sets.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSetsResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the photosets element.
        /// </summary>
        [XmlElement(ElementName = "photosets")]
        public FlickrPhotoSets PhotoSets { get; set; }
    }
}
