using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an abstract web response element from Flickr.
    /// </summary>
    [XmlRoot(ElementName = "rsp")]
    [XmlSerializerFormat]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public abstract class FlickrWebResponse
    {
        #region web response fields.
        /// <summary>
        /// Represents a constant value as 'ok'.
        /// </summary>
        public const string SuccessStatus = "ok";

        /// <summary>
        /// Represents a constant value as 'fail'.
        /// </summary>
        public const string FailStatus = "fail";
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets status type - ok or fail.
        /// </summary>
        [XmlAttribute(AttributeName = "stat")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets error.
        /// </summary>
        [XmlElement(ElementName = "err")]
        public FlickrError Error { get; set; }

        /// <summary>
        /// Gets a value indicating whether this service response instance
        /// is success or fail.
        /// </summary>
        public bool IsSuccess
        {
            // Ordinal comparison with "ok". A missing stat attribute or any other value, including
            // "fail", gives false.
            get { return Status == SuccessStatus; }
        }
        #endregion
    }
}
