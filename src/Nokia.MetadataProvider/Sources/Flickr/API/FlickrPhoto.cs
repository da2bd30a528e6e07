using System.ComponentModel;
using System.ServiceModel;
using Nokia.MetadataProvider.Common;
using System.IO;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr photo entity.
    /// </summary>
    [XmlRoot(ElementName = "photo")]
    [XmlSerializerFormat]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrPhoto
    {
        #region Constant and Creation
        /// <summary>
        /// Initializes a new instance of the FlickrPhoto class.
        /// </summary>
        public FlickrPhoto()
        {
        }
        #endregion

        #region Additional Properties and Methods
        /// <summary>
        /// Gets or sets the id attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the owner attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the secret attribute.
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
        /// Gets or sets the title attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the public attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "ispublic")]
        public string IsPublic { get; set; }

        /// <summary>
        /// Gets or sets the IsFriend attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "isfriend")]
        public string IsFriend { get; set; }

        /// <summary>
        /// Gets or sets the IsFamily attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "isfamily")]
        public string IsFamily { get; set; }

        /// <summary>
        /// Gets or sets the DateTaken attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "datetaken")]
        public string DateTaken { get; set; }

        /// <summary>
        /// Gets or sets the DateTakenGranularity attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "datetakengranularity")]
        public string DateTakenGranularity { get; set; }

        /// <summary>
        /// Gets or sets the DateUpload attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "dateupload")]
        public string DateUpload { get; set; }

        /// <summary>
        /// Gets or sets the Latitude attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "latitude")]
        public string Latitude { get; set; }

        /// <summary>
        /// Gets or sets the Longitude attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "longitude")]
        public string Longitude { get; set; }

        /// <summary>
        /// Gets or sets the accuracy attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "accuracy")]
        public string Accuracy { get; set; }

        /// <summary>
        /// Gets or sets the context attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "context")]
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets the icon server attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconserver")]
        public string IconServer { get; set; }

        /// <summary>
        /// Gets or sets the icon server farm attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "iconfarm")]
        public string IconFarm { get; set; }

        /// <summary>
        /// Gets or sets the LastUpdate attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "lastupdate")]
        public string LastUpdate { get; set; }

        /// <summary>
        /// Gets or sets the License attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "license")]
        public string License { get; set; }

        /// <summary>
        /// Gets or sets the photo machine tags.
        /// </summary>
        [XmlAttribute(AttributeName = "machine_tags")]
        public string MachineTags { get; set; }

        /// <summary>
        /// Gets or sets the photo media.
        /// </summary>
        [XmlAttribute(AttributeName = "media")]
        public string Media { get; set; }

        /// <summary>
        /// Gets or sets the photo media status.
        /// </summary>
        [XmlAttribute(AttributeName = "media_status")]
        public string MediaStatus { get; set; }

        /// <summary>
        /// Gets or sets the photo OwnerName.
        /// </summary>
        [XmlAttribute(AttributeName = "ownername")]
        public string OwnerName { get; set; }

        /// <summary>
        /// Gets or sets the OwnerPathAlias.
        /// </summary>
        [XmlAttribute(AttributeName = "pathalias")]
        public string PathAlias { get; set; }

        /// <summary>
        /// Gets or sets the photo tags.
        /// </summary>
        [XmlAttribute(AttributeName = "tags")]
        public string Tags { get; set; }

        /// <summary>
        /// Gets or sets the number of views.
        /// </summary>
        [XmlAttribute(AttributeName = "views")]
        public string Views { get; set; }

        /// <summary>
        /// Gets or sets original secret.
        /// </summary>
        [XmlAttribute(AttributeName = "originalsecret")]
        public string OriginalSecret { get; set; }

        /// <summary>
        /// Gets or sets original format.
        /// </summary>
        [XmlAttribute(AttributeName = "originalformat")]
        public string OriginalFormat { get; set; }

        #region Original Dimension

        /// <summary>
        /// Gets or sets original thumbnail url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_o")]
        public string OriginalUrl { get; set; }

        /// <summary>
        /// Gets or sets original thumbnail height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_o")]
        public string OriginalHeight { get; set; }

        /// <summary>
        /// Gets or sets original thumbnail width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_o")]
        public string OriginalWidth { get; set; }

        #endregion

        #region PhotoDimension

        /// <summary>
        /// Gets or sets the photo thumbnail url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_t")]
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Gets or sets the photo thumbnail height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_t")]
        public string ThumbnailHeight { get; set; }

        /// <summary>
        /// Gets or sets the photo thumbnail width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_t")]
        public string ThumbnailWidth { get; set; }

        /// <summary>
        /// Gets or sets the photo small square url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_sq")]
        public string SmallSquareUrl { get; set; }

        /// <summary>
        /// Gets or sets the photo small square height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_sq")]
        public string SmallSquareHeight { get; set; }

        /// <summary>
        /// Gets or sets the photo small square width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_sq")]
        public string SmallSquareWidth { get; set; }

        /// <summary>
        /// Gets or sets the photo large square url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_q")]
        public string LargeSquareUrl { get; set; }

        /// <summary>
        /// Gets or sets the photo large square height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_q")]
        public string LargeSquareHeight { get; set; }

        /// <summary>
        /// Gets or sets the photo large square width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_q")]
        public string LargeSquareWidth { get; set; }

        /// <summary>
        /// Gets or sets small 240 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_s")]
        public string Small240Url { get; set; }

        /// <summary>
        /// Gets or sets small 240 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_s")]
        public string Small240Height { get; set; }

        /// <summary>
        /// Gets or sets small 240 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_s")]
        public string Small240Width { get; set; }

        /// <summary>
        /// Gets or sets small 320 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_n")]
        public string Small320Url { get; set; }

        /// <summary>
        /// Gets or sets small 320 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_n")]
        public string Small320Height { get; set; }

        /// <summary>
        /// Gets or sets small 320 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_n")]
        public string Small320Width { get; set; }

        /// <summary>
        /// Gets or sets medium 500 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_m")]
        public string Medium500Url { get; set; }

        /// <summary>
        /// Gets or sets medium 500 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_m")]
        public string Medium500Height { get; set; }

        /// <summary>
        /// Gets or sets medium 500 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_m")]
        public string Medium500Width { get; set; }

        /// <summary>
        /// Gets or sets medium 640 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_z")]
        public string Medium640Url { get; set; }

        /// <summary>
        /// Gets or sets medium 640 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_z")]
        public string Medium640Height { get; set; }

        /// <summary>
        /// Gets or sets medium 640 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_z")]
        public string Medium640Width { get; set; }

        /// <summary>
        /// Gets or sets medium 800 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_c")]
        public string Medium800Url { get; set; }

        /// <summary>
        /// Gets or sets medium 800 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_c")]
        public string Medium800Height { get; set; }

        /// <summary>
        /// Gets or sets medium 800 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_c")]
        public string Medium800Width { get; set; }

        /// <summary>
        /// Gets or sets large 1024 url.
        /// </summary>
        [XmlAttribute(AttributeName = "url_l")]
        public string Large1024Url { get; set; }

        /// <summary>
        /// Gets or sets large 1024 height.
        /// </summary>
        [XmlAttribute(AttributeName = "height_l")]
        public string Large1024Height { get; set; }

        /// <summary>
        /// Gets or sets large 1024 width.
        /// </summary>
        [XmlAttribute(AttributeName = "width_l")]
        public string Large1024Width { get; set; }

        #endregion

        /// <summary>
        /// Gets a value indicating whether this photo is considered
        /// a photo type.
        /// </summary>
        /// <returns>True if the media is a photo; false otherwise.</returns>
        public bool IsPhoto
        {
            // Ordinal, case-sensitive comparison against "photo". A null or absent media attribute
            // makes both IsPhoto and IsVideo false.
            get { return Media == PhotoMedia; }
        }

        /// <summary>
        /// Gets a value indicating whether this photo is considered
        /// a video type.
        /// </summary>
        /// <returns>True if the photo is a video; false otherwise.</returns>
        public bool IsVideo
        {
            // Matches only the exact value "video"; any other media value makes this false.
            get { return Media == VideoMedia; }
        }

        /// <summary>
        /// Gets a value indicating whether the progress of 
        /// upload / transcoding is in ready status or not.
        /// </summary>
        /// <returns>True if the photo is ready; false otherwise.</returns>
        public bool IsMediaReady
        {
            // Only the exact value "ready" counts; a null or absent media_status reads as not
            // ready.
            get { return MediaStatus == ReadyMediaStatus; }
        }

        /// <summary>
        /// Gets the path to an image dependent on its size.
        /// </summary>
        public string Path
        {
            get
            {
                // The original size wins whenever url_o is present. It is returned only when the
                // request asked for that size and the owner allows it to be shown.
                if (!string.IsNullOrWhiteSpace(OriginalUrl))
                    return OriginalUrl;

                // Fallback order is url_l, then url_z, then url_m. url_c, url_n, url_s, url_q,
                // url_sq and url_t are never considered. If all of these are blank, Medium500Url
                // is returned even when it is null.
                return !string.IsNullOrWhiteSpace(Large1024Url)
                               ? Large1024Url
                               : (!string.IsNullOrWhiteSpace(Medium640Url)
                                          ? Medium640Url
                                          : Medium500Url);
            }
        }

        /// <summary>
        /// Gets the possible height dimension.
        /// </summary>
        public string Height
        {
            get
            {
                // Each dimension is chosen on its own, in the same order as Path. It matches
                // Path's size only when that size supplies both the url and this attribute. For
                // example, url_o with no height_o gives Path from the original and Height from the
                // next size that has a height.
                if (!string.IsNullOrWhiteSpace(OriginalHeight))
                    return OriginalHeight;

                return !string.IsNullOrWhiteSpace(Large1024Height)
                               ? Large1024Height
                               : (!string.IsNullOrWhiteSpace(Medium640Height)
                                          ? Medium640Height
                                          : Medium500Height);
            }
        }

        /// <summary>
        /// Gets the possible width dimension.
        /// </summary>
        public string Width
        {
            get
            {
                // Same order and caveat as Height: original, then l, z, m. The value is returned
                // as the raw attribute string, unparsed.
                if (!string.IsNullOrWhiteSpace(OriginalWidth))
                    return OriginalWidth;

                return !string.IsNullOrWhiteSpace(Large1024Width)
                               ? Large1024Width
                               : (!string.IsNullOrWhiteSpace(Medium640Width)
                                          ? Medium640Width
                                          : Medium500Width);
            }
        }

        /// <summary>
        /// Gets a thumbnail suitable for showing in a gallery grid.
        /// </summary>
        public string LargeThumbnailPath
        {
            get
            {
                // Same chain as Path without the original size, so a very large original never
                // becomes the gallery thumbnail. Falls through to Medium500Url, which may be null.
                return !string.IsNullOrWhiteSpace(Large1024Url)
                               ? Large1024Url
                               : (!string.IsNullOrWhiteSpace(Medium640Url)
                                          ? Medium640Url
                                          : Medium500Url);
            }
        }

        /// <summary>
        /// Gets a thumbnail suitable for using in tiles and live tiles.
        /// </summary>
        public string SmallThumbnailPath
        {
            get
            {
                // Only url_z and url_m are considered, so tiles never use the 1024 size. The
                // result is null if neither was requested.
                return !string.IsNullOrWhiteSpace(Medium640Url)
                               ? Medium640Url
                               : Medium500Url;
            }
        }

        /// <summary>
        /// Gets the original format, or else the file extension
        /// of the medium 500 url.
        /// </summary>
        public string FileExtension
        {
            get
            {
                // Written as System.IO.Path because the Path property of this class would
                // otherwise be picked up. GetExtension keeps the leading dot, e.g. ".jpg" from
                // ".../x_m.jpg", and returns null for a null url.
                return !string.IsNullOrWhiteSpace(OriginalFormat)
                    ? OriginalFormat
                    : System.IO.Path.GetExtension(Medium500Url);
            }
        }
        #endregion

        #region Description Properties and Methods
        /// <summary>
        /// Gets or sets the photo description element.
        /// </summary>
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        #endregion

        /// <summary>
        /// Compared with == against the media attribute, so the case must match what the service
        /// returns.
        /// </summary>
        public const string PhotoMedia = "photo";

        public const string VideoMedia = "video";

        /// <summary>
        /// Compared against media_status by IsMediaReady; any other status, including null, counts
        /// as not ready.
        /// </summary>
        public const string ReadyMediaStatus = "ready";
    }
}
