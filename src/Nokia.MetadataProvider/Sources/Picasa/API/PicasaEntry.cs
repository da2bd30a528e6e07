/*
 * Maps one Atom entry onto properties through XmlSerializer, taking elements from the Atom,
 * photos, Media RSS, GeoRSS and EXIF namespaces. MediaType classifies the entry from the Atom id
 * text and from whether an originalvideo element was read. ToString uses that class to label the
 * title.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    [XmlSerializerFormat]
    [XmlRoot("entry")]
    public class PicasaEntry
    {
        /// <summary>
        /// Marker text searched for in Url to tell photo and video entries apart from albums.
        /// </summary>
        private readonly string _photoStr = "photoid";

        /// <summary>
        /// Two properties share the local name id. This one reads the element in the photos
        /// namespace, and Url below reads the one without an explicit namespace.
        /// </summary>
        [XmlElement(ElementName = "id", Namespace = "http://schemas.google.com/photos/2007")]
        public string Id { get; set; }

        [XmlElement(ElementName = "id")]
        public string Url { get; set; }

        [XmlElement(ElementName = "published")]
        public string Published { get; set; }

        [XmlElement(ElementName = "updated")]
        public string Updated { get; set; }

        [XmlElement(ElementName = "title")]
        public string Title { get; set; }

        [XmlElement(ElementName = "rights")]
        public string Rights { get; set; }

        [XmlElement(ElementName = "originalvideo", Namespace = "http://schemas.google.com/photos/2007")]
        public PicasaVideoContent OriginalVideo { get; set; }

        [XmlElement(ElementName = "size", Namespace = "http://schemas.google.com/photos/2007")]
        public string Size { get; set; }

        [XmlElement(ElementName = "group", Namespace = "http://search.yahoo.com/mrss/")]
        public PicasaMediaGroup Media { get; set; }

        [XmlElement(ElementName = "where", Namespace = "http://www.georss.org/georss")]
        public PicasaGeoData Location { get; set; }

        [XmlElement(ElementName = "tags", Namespace = "http://schemas.google.com/photos/exif/2007")]
        public PicasaExifTags Tags { get; set; }

        [XmlElement(ElementName = "timestamp", Namespace = "http://schemas.google.com/photos/2007")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Url must be non-null before this is read. If Url contains "photoid", the entry is a
        /// video when OriginalVideo was read and a photo otherwise. Any other Url means an album.
        /// </summary>
        public PicasaEntryType MediaType
        {
            get
            {
                if (Url.Contains(_photoStr))
                {
                    if (OriginalVideo != null)
                    {
                        return PicasaEntryType.Video;
                    }
                    return PicasaEntryType.Photo;
                }
                return PicasaEntryType.Album;
            }
        }

        /// <summary>
        /// Prefixes Title with the MediaType label, so an album titled Trip gives "Album: Trip". It
        /// has the same non-null Url precondition.
        /// </summary>
        public override string ToString()
        {
            switch (MediaType)
            {
                case PicasaEntryType.Photo:
                    return string.Format("Photo: {0}",
                        Title);
                case PicasaEntryType.Video:
                    return string.Format("Video: {0}",
                        Title);
                case PicasaEntryType.Album:
                    return string.Format("Album: {0}",
                        Title);
                default:
                    return string.Format("Unknown: {0}",
                        Title);
            }
        }
    }
}
