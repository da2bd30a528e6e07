using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr people entity.
    /// </summary>
    [XmlRoot(ElementName = "people")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPeople
    {
        #region Constant and Creation
        /// <summary>
        /// Initializes a new instance of the FlickrPeople class.
        /// </summary>
        public FlickrPeople()
        {
            // Starts empty so PersonCollection is never null, even when the response has no
            // "person" elements. Total and the photo sizes stay strings and are not parsed here.
            PersonCollection = new List<FlickrPerson>();
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the total attribute value.
        /// </summary>
        [XmlAttribute(AttributeName = "total")]
        public string Total { get; set; }

        /// <summary>
        /// Gets or sets photo width attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "photo_width")]
        public string PhotoWidth { get; set; }

        /// <summary>
        /// Gets or sets photo height attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "photo_height")]
        public string PhotoHeight { get; set; }

        /// <summary>
        /// Gets or sets a list of Flickr person entities.
        /// </summary>
        [XmlElement(ElementName = "person")]
        public List<FlickrPerson> PersonCollection { get; set; }
        #endregion
    }
}
