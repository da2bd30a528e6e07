/*
 * Notification about a device: adds its source and, under meta, the peer's details as an
 * NcaPeerListItem.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaNotificationDevice : NcaNotificationCommon
    {
        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "meta")]
        public NcaPeerListItem Meta { get; set; }
    }
}
