using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents the sizes a Flickr photo or video is available in.
    /// </summary>
    [XmlRoot(ElementName = "sizes")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrSizes
    {
        /// <summary>
        /// Creates a new instance of the FlickrSizes class.
        /// </summary>
        public FlickrSizes()
        {
            // Starts empty, so the label indexer finds nothing instead of throwing when no size
            // elements are present.
            SizeCollection = new List<FlickrSize>();
        }

        [XmlElement(ElementName = "size")]
        public List<FlickrSize> SizeCollection { get; set; }

        /// <summary>
        /// Gets the size with the label (e.g. "Site MP4"), or null.
        /// </summary>
        public FlickrSize this[string label]
        {
            // Exact, case-sensitive match on the label. Returns the first of any duplicates, or
            // null when none match.
            get { return SizeCollection.FirstOrDefault(s => s.Label == label); }
        }
    }

    /// <summary>
    /// Represents one size of a Flickr photo or video.
    /// </summary>
    [XmlRoot(ElementName = "size")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrSize
    {
        [XmlAttribute(AttributeName = "label")]
        public string Label { get; set; }

        /// <summary>
        /// Width and height stay raw strings as sent and must be parsed before any numeric use.
        /// </summary>
        [XmlAttribute(AttributeName = "width")]
        public string Width { get; set; }

        [XmlAttribute(AttributeName = "height")]
        public string Height { get; set; }

        /// <summary>
        /// Gets or sets the URL of the file in this size.
        /// </summary>
        [XmlAttribute(AttributeName = "source")]
        public string Source { get; set; }

        [XmlAttribute(AttributeName = "media")]
        public string Media { get; set; }
    }
}
