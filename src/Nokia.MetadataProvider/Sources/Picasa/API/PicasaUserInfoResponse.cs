/*
 * Data-contract shape of the user-info reply: id, full, given and family names, link, gender,
 * birthday and locale as strings, or an error object. IsSuccess is true exactly when no error
 * member was read. It does not check that any profile field is set.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    [DataContract]
    internal class PicasaUserInfoResponse
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "given_name")]
        public string GivenName { get; set; }

        [DataMember(Name = "family_name")]
        public string FamilyName { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "gender")]
        public string Gender { get; set; }

        [DataMember(Name = "birthday")]
        public string Birthday { get; set; }

        [DataMember(Name = "locale")]
        public string Locale { get; set; }

        [DataMember(Name = "error")]
        public PicasaError Error { get; set; }

        public bool IsSuccess
        {
            get { return Error == null; }
        }
    }
}
