using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an web response for Flickr people.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPeopleResponse : FlickrWebResponse
    {
        /// <summary>
        /// Gets or sets the people response container element.
        /// </summary>
        [XmlElement(ElementName = "people")]
        public FlickrPeople People { get; set; }
    }
}
