using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Notification image list item with standard DLNA meta
    /// </summary>
    [DataContract]
    internal class NcaPictureNotificationMediaRich : NcaNotificationMediaCommon
    {
        /// <summary>
        /// The picture metadata adds no members, so this reads the same keys as the base metadata.
        /// </summary>
        [DataMember(Name = "meta")]
        public NcaDirectoryPictureMetadata Meta { get; set; }
    }
}
