using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr user.
    /// </summary>
    [XmlRoot(ElementName = "user")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrUser
    {
        /// <summary>
        /// Gets or sets the user's id (NSID).
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        [XmlElement(ElementName = "username")]
        public string UserName { get; set; }
    }
}
