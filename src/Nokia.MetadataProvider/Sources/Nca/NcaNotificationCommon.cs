/*
 * Maps the id, type and status keys shared by notifications; the device and media notification
 * contracts derive from it.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaNotificationCommon
    {
        [DataMember(Name = "id")]
        public uint Id { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }
    }
}
