/*
 * Abstract base for XML feed replies, holding the feed-level id, updated, title, icon and rights
 * elements as strings. Subclasses such as PicasaContentResponse add their own root element and
 * entry list.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    public abstract class PicasaWebResponse
    {
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "updated")]
        public string Updated { get; set; }

        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "icon")]
        public string Icon { get; set; }

        [XmlElement(ElementName = "rights")]
        public string Rights { get; set; }
    }
}
