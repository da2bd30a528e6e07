/*
 * Serialized error payload with a code, a message and a list of PicasaErrorReason details.
 * PicasaUserInfoResponse carries one in its Error member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [DataContract]
    internal class PicasaError
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }
        [DataMember(Name ="message")]
        public string Message { get; set; }
        [DataMember(Name = "errors")]
        public List<PicasaErrorReason> Errors { get; set; }
    }
}
