using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flicker error.
    /// </summary>
    [XmlRoot(ElementName = "err")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrError
    {
        /// <summary>
        /// Gets or sets error code.
        /// </summary>
        [XmlAttribute(AttributeName = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        [XmlAttribute(AttributeName = "msg")]
        public string Message { get; set; }
    }
}
