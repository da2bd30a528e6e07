using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr photos entity.
    /// </summary>
    [XmlRoot(ElementName = "photos")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotos
    {
        #region Constant and Creation

        /// <summary>
        /// Creates a new instance of the FlickrPhotos class.
        /// </summary>
        public FlickrPhotos()
        {
            // Starts empty so PhotoCollection is never null for a page with no "photo" elements.
            // Page, PerPage and Total are kept as the raw attribute strings.
            PhotoCollection = new List<FlickrPhoto>();
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the current page attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "page")]
        public string Page { get; set; }

        /// <summary>
        /// Gets or sets the number of photos per page.
        /// </summary>
        [XmlAttribute(AttributeName = "perpage")]
        public string PerPage { get; set; }

        /// <summary>
        /// Gets or sets the total number of photos available.
        /// </summary>
        [XmlAttribute(AttributeName = "total")]
        public string Total { get; set; }

        /// <summary>
        /// Gets or sets a list of photo for the current set.
        /// </summary>
        [XmlElement(ElementName = "photo")]
        public List<FlickrPhoto> PhotoCollection { get; set; }
        #endregion
    }
}
