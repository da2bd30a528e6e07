/*
 * Maps just a uri and path pair, the same two keys a notification media entry carries.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaNotificationMediaOrigin
    {
        [DataMember(Name = "uri")]
        public string Uri { get; set; }
        
        [DataMember(Name = "path")]
        public string Path { get; set; }
    }
}
