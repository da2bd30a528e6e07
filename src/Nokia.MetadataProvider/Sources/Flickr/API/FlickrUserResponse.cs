using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for the logged in Flickr user.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrUserResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the user element.
        /// </summary>
        [XmlElement(ElementName = "user")]
        public FlickrUser User { get; set; }
    }
}
