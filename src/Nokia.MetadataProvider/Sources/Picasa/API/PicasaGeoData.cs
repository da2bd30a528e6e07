/*
 * Wraps a GeoRSS where element of an entry. Its only content is a GML Point, which PicasaGeoPoint
 * turns into latitude and longitude.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("where")]
    public class PicasaGeoData
    {
        [XmlElement(ElementName = "Point", Namespace = "http://www.opengis.net/gml")]
        public PicasaGeoPoint Point { get; set; }
       
    }
}
