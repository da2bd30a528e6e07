using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr person entity.
    /// </summary>
    [XmlRoot(ElementName = "person")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPerson
    {
        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the user id attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "nsid")]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the user name attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "username")]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the icon server attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconserver")]
        public string IconServer { get; set; }

        /// <summary>
        /// Gets or sets the icon farm attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconfarm")]
        public string IconFarm { get; set; }

        /// <summary>
        /// Gets or sets the real name attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "realname")]
        public string RealName { get; set; }

        /// <summary>
        /// Gets or sets the path alias attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "path_alias")]
        public string PathAlias { get; set; }

        /// <summary>
        /// Gets or sets the user added by attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "added_by")]
        public string AddedBy { get; set; }

        /// <summary>
        /// Gets or sets the X co-ordinates attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "x")]
        public string X { get; set; }

        /// <summary>
        /// Gets or sets the Y co-ordinates attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "y")]
        public string Y { get; set; }

        /// <summary>
        /// Gets or sets the width dimension attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "w")]
        public string Width { get; set; }

        /// <summary>
        /// Gets or sets the height dimension attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "h")]
        public string Height { get; set; }

        /// <summary>
        /// Gets the name of the user, either their
        /// chosen username or their 'real name'.
        /// </summary>
        public string Name
        {
            get
            {
                // RealName is used only when it holds a non-whitespace character; null, "" or "  "
                // falls back to UserName. For example, RealName " " with UserName "user1" gives
                // "user1". UserName may itself be null, so Name can be null.
                return string.IsNullOrWhiteSpace(RealName)
                           ? UserName
                           : RealName;
            }
        }
        #endregion
    }
}
