using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Notification directory list item with standard DLNA meta
    /// </summary>
    [DataContract]
    internal class NcaNotificationMediaRich : NcaNotificationMediaCommon
    {
        /// <summary>
        /// Base metadata type, so video-only keys in the payload are dropped.
        /// </summary>
        [DataMember(Name = "meta")]
        public NcaDirectoryItemMetadata Meta { get; set; }
    }
}
