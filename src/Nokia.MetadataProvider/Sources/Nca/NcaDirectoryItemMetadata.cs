/*
 * Maps one JSON metadata object for a listed item onto properties through DataContract attributes,
 * each DataMember name being the JSON key. It is nested under NcaDirectoryListItem and the rich
 * notification classes, and the picture and video metadata contracts derive from it. Most values
 * are kept as the received strings, so dates, coordinates and tags are not parsed here.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Base class for NCA metadata.
    /// </summary>
    [DataContract]
    internal class NcaDirectoryItemMetadata
    {
        /// <summary>
        /// With no Name given, the key is the property name itself, "Type", unlike the lower-case
        /// keys of the other members.
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        [DataMember(Name = "size")]
        public long Size { get; set; }

        [DataMember(Name = "date")]
        public string Date { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "tags")]
        public string Tags { get; set; }

        [DataMember(Name = "mime_type")]
        public string MimeType { get; set; }

        [DataMember(Name = "author")]
        public string Author { get; set; }

        [DataMember(Name = "orientation")]
        public string Orientation { get; set; }

        /// <summary>
        /// Coordinates are kept as the received strings, not as numbers.
        /// </summary>
        [DataMember(Name = "longitude")]
        public string Longitude { get; set; }

        [DataMember(Name = "latitude")]
        public string Latitude { get; set; }

        /// <summary>
        /// Dimensions map straight to uint, unlike the video contract, which reads its counts as
        /// int and turns negatives into zero.
        /// </summary>
        [DataMember(Name = "width")]
        public uint Width { get; set; }

        [DataMember(Name = "height")]
        public uint Height { get; set; }

        [DataMember(Name = "thumb_width")]
        public uint ThumbWidth { get; set; }

        [DataMember(Name = "thumb_height")]
        public uint ThumbHeight { get; set; }

        [DataMember(Name = "thumb_url")]
        public string ThumbUrl { get; set; }

        [DataMember(Name = "resize_width")]
        public uint ResizeWidth { get; set; }

        [DataMember(Name = "resize_height")]
        public uint ResizeHeight { get; set; }

        [DataMember(Name = "resize_url")]
        public string ResizeUrl { get; set; }

        [DataMember(Name = "camera_manufacturer")]
        public string CameraManufacturer { get; set; }

        [DataMember(Name = "camera_model")]
        public string CameraModel { get; set; }

        [DataMember(Name = "rating")]
        public string Rating { get; set; }
    }
}
