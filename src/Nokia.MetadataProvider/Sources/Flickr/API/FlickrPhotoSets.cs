using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a page of Flickr photo sets.
    /// </summary>
    [XmlRoot(ElementName = "photosets")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSets
    {
        /// <summary>
        /// Creates a new instance of the FlickrPhotoSets class.
        /// </summary>
        public FlickrPhotoSets()
        {
            // Starts empty, so a page with no photoset elements leaves an empty list rather than
            // null.
            PhotoSetCollection = new List<FlickrPhotoSet>();
        }

        /// <summary>
        /// Paging attributes stay raw strings; any numeric use has to parse them and handle missing
        /// values.
        /// </summary>
        [XmlAttribute(AttributeName = "page")]
        public string Page { get; set; }

        [XmlAttribute(AttributeName = "pages")]
        public string Pages { get; set; }

        [XmlAttribute(AttributeName = "perpage")]
        public string PerPage { get; set; }

        [XmlAttribute(AttributeName = "total")]
        public string Total { get; set; }

        /// <summary>
        /// Gets or sets the photo sets of the page.
        /// </summary>
        [XmlElement(ElementName = "photoset")]
        public List<FlickrPhotoSet> PhotoSetCollection { get; set; }
    }
}
