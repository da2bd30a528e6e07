/*
 * Maps a Media RSS group element of an entry. Credit, title and description are read as text. Each
 * repeated content or thumbnail child becomes one PicasaMediaContent in the matching list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("group")]
    public class PicasaMediaGroup
    {
        [XmlElement(ElementName = "credit")]
        public string Credit { get; set; }

        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "content")]
        public List<PicasaMediaContent> Content { get; set; }

        [XmlElement(ElementName = "description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "thumbnail")]
        public List<PicasaMediaContent> Thumbnails { get; set; }
    }
}
