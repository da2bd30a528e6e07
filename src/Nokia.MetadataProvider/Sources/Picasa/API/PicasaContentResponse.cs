/*
 * Root of an Atom feed reply for XmlSerializer. Each entry element becomes one PicasaEntry in
 * Entries, and the feed-level fields come from PicasaWebResponse.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("feed", Namespace = "http://www.w3.org/2005/Atom")]
    public class PicasaContentResponse : PicasaWebResponse
    {
        [XmlElement(ElementName = "entry")]
        public List<PicasaEntry> Entries { get; set; }
    }
}
