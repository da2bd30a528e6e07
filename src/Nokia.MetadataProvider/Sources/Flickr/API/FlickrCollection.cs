using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr collection entity.
    /// </summary>
    [XmlRoot(ElementName = "photoset")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrCollection
    {
        #region Constant and Creation
        /// <summary>
        /// Creates a new instance of the FlickrCollection class.
        /// </summary>
        public FlickrCollection()
        {
            // The lists start empty, so a collection without icon photos, sets or child
            // collections has empty lists, not null ones.
            PhotoCollection = new List<FlickrPhoto>();
            // Sets are read as repeated "set" elements directly inside the collection, while icon
            // photos sit inside an "iconphotos" wrapper.
            PhotoSetCollection = new List<FlickrPhotoSet>();
            // Collections nest: a child "collection" element is read with this same class, to any
            // depth.
            CollectionCollection = new List<FlickrCollection>();
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the the collection id attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the title attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the title element.
        /// </summary>
        [XmlElement(ElementName = "title")]
        public string AltTitle { get { return Title; } set { Title = value; } }

        /// <summary>
        /// Gets or sets the description attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the description element.
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string AltDescription { get { return Description; } set { Description = value; } }

        /// <summary>
        /// Gets or sets the icon large attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconlarge")]
        public string IconLarge { get; set; }

        /// <summary>
        /// Gets or sets the icon small attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconsmall")]
        public string IconSmall { get; set; }

        /// <summary>
        /// Gets or sets the number of collections in this collection.
        /// </summary>
        [XmlAttribute(AttributeName = "child_count")]
        public string ChildCount { get; set; }

        /// <summary>
        /// Gets or sets the date created attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "datecreate")]
        public string DateCreate { get; set; }

        /// <summary>
        /// Gets or sets the server attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "server")]
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the secret attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "secret")]
        public string Secret { get; set; }

        /// <summary>
        /// Gets or sets a list of photos for the iconphotos element within of the current collection.
        /// </summary>
        [XmlArray(ElementName = "iconphotos")]
        [XmlArrayItem(ElementName = "photo")]
        public List<FlickrPhoto> PhotoCollection { get; set; }

        /// <summary>
        /// Gets or sets a list of sets within of the current collection.
        /// </summary>
        [XmlElement(ElementName = "set")]
        public List<FlickrPhotoSet> PhotoSetCollection { get; set; }

        /// <summary>
        /// Gets or sets a list of collections within of the current collection.
        /// </summary>
        [XmlElement(ElementName = "collection")]
        public List<FlickrCollection> CollectionCollection { get; set; }
        #endregion
    }
}
