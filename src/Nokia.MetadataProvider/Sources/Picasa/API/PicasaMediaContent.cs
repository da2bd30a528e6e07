/*
 * Maps a media element's type, url, medium, width and height attributes as raw strings.
 * PicasaMediaGroup uses this class for both content and thumbnail items, so callers must parse the
 * sizes themselves.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("content")]
    public class PicasaMediaContent
    {
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; } 
        
        [XmlAttribute(AttributeName = "url")]
        public string Url { get; set; } 

        [XmlAttribute(AttributeName = "medium")]
        public string Medium { get; set; } 
        
        [XmlAttribute(AttributeName = "width")]
        public string Width { get; set; } 
        
        [XmlAttribute(AttributeName = "height")]
        public string Height { get; set; }         
    }
}
