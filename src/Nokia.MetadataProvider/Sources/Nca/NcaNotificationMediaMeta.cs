/*
 * Maps only the thumbnail and resized-image URLs, a subset of the keys in the full item metadata.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaNotificationMediaMeta
    {
        [DataMember(Name = "thumb_url")]
        public string ThumbUrl { get; set; }

        [DataMember(Name = "resize_url")]
        public string ResizeUrl { get; set; }
    }
}
