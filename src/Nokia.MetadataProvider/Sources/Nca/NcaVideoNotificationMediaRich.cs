using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Notification video list item with standard DLNA meta
    /// </summary>
    [DataContract]
    internal class NcaVideoNotificationMediaRich : NcaNotificationMediaCommon
    {
        /// <summary>
        /// Typed as video metadata so album, bit_rate and the other video keys are read from the
        /// payload.
        /// </summary>
        [DataMember(Name = "meta")]
        public NcaDirectoryVideoMetadata Meta { get; set; }
    }
}
