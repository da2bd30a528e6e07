using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr photo set entity.
    /// </summary>
    [XmlRoot(ElementName = "photoset")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhotoSet
    {
        #region Constant and Creation
        /// <summary>
        /// Creates a new instance of the FlickrPhotoSet class.
        /// </summary>
        public FlickrPhotoSet()
        {
            // Starts empty so PhotoCollection is never null when the set has no "photo" elements.
            // Title and Description can arrive either as attributes or as child elements. Each
            // pair shares one backing property, so whichever is read last is kept. XmlSerializer
            // reads attributes before child elements, so an element value replaces an attribute
            // value.
            PhotoCollection = new List<FlickrPhoto>();
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the current set id attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the primary key attribute element.
        /// </summary>
        [XmlAttribute(AttributeName = "primary")]
        public string Primary { get; set; }

        /// <summary>
        /// Gets or sets the owner id attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the owner name attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "ownername")]
        public string OwnerName { get; set; }

        /// <summary>
        /// Gets or sets the secret key attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "secret")]
        public string Secret { get; set; }

        /// <summary>
        /// Gets or sets the server attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "server")]
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the farm attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "farm")]
        public string Farm { get; set; }

        /// <summary>
        /// Gets or sets total photos attribiute.
        /// </summary>
        [XmlAttribute(AttributeName = "photos")]
        public string Photos { get; set; }

        /// <summary>
        /// Gets or sets total videos attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "videos")]
        public string Videos { get; set; }

        /// <summary>
        /// Gets or sets total number of views attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "count_views")]
        public string CountViews { get; set; }

        /// <summary>
        /// Gets or sets comment comments attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "count_comments")]
        public string CountComments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user can comment or not.
        /// </summary>
        [XmlAttribute(AttributeName = "can_comment")]
        public string CanComment { get; set; }

        /// <summary>
        /// Gets or sets the date create attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "date_create")]
        public string DateCreate { get; set; }

        /// <summary>
        /// Gets or sets the date updated attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "date_update")]
        public string DateUpdate { get; set; }

        /// <summary>
        /// Gets or sets the current page attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "page")]
        public string Page { get; set; }

        /// <summary>
        /// Gets or sets the number of photos per page to return for the current.
        /// </summary>
        [XmlAttribute(AttributeName = "perpage")]
        public string PerPage { get; set; }

        /// <summary>
        /// Gets or sets the total number of pages available.
        /// </summary>
        [XmlAttribute(AttributeName = "pages")]
        public string Pages { get; set; }

        /// <summary>
        /// Gets or sets the total number of photos in this set.
        /// </summary>
        [XmlAttribute(AttributeName = "total")]
        public string Total { get; set; }
        #endregion

        #region Title Properties and Methods
        /// <summary>
        /// Gets or sets the title attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the Title element value.
        /// </summary>
        [XmlElement(ElementName = "title")]
        public string AltTitle { get { return Title; } set { Title = value; } }
        #endregion

        #region Description Properties and Methods
        /// <summary>
        /// Gets or sets the description attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the description element value.
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string AltDescription { get { return Description; } set { Description = value; } }
        #endregion

        #region Photos Properties and Methods
        /// <summary>
        /// Gets or sets a list of photo for the current set.
        /// </summary>
        [XmlElement(ElementName = "photo")]
        public List<FlickrPhoto> PhotoCollection { get; set; }
        #endregion
    }
}
