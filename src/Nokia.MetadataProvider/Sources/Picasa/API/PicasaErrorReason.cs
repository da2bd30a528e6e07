/*
 * Data-contract shape of one entry in a PicasaError's errors list: domain, reason, message,
 * locationType and location, all kept as raw strings.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [DataContract]
    internal class PicasaErrorReason
    {
        [DataMember(Name = "domain")]
        public string Domain { get; set; }
        [DataMember(Name ="reason")]
        public string Reason { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "locationType")]
        public string LocationType { get; set; }
        [DataMember(Name = "location")]
        public string Location { get; set; }
   }
}
