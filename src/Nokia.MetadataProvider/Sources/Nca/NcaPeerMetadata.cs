/*
 * Maps a peer device's JSON description: its network address, names, type and a nested meta
 * object. The status key passes through a private string property that converts it to an
 * NcaPeerMetadataStatus value, while Operation and Status stay out of serialization.
 * NcaPeerListItem adds a uuid, and MetaMeta holds the pairing fields.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// NCA peer result
    /// </summary>
    [DataContract]
    internal class NcaPeerMetadata
    {
        /// <summary>
        /// Has no JSON key; it only holds what code assigns.
        /// </summary>
        [IgnoreDataMember]
        public string Operation
        {
            get;
            set;
        }

        [IgnoreDataMember]
        public NcaPeerMetadataStatus Status
        {
            get;
            set;
        }

        [DataMember(Name = "private_port")]
        public uint PrivatePort { get; set; }

        [DataMember(Name = "hostname")]
        public string Hostname { get; set; }

        [DataMember(Name = "private_ip")]
        public string PrivateIp { get; set; }

        [DataMember(Name = "device_type")]
        public string DeviceType { get; set; }

        /// <summary>
        /// No Name is given, so the key is the property name, device_color.
        /// </summary>
        [DataMember]
        public string device_color { get; set; }

        [DataMember(Name = "friendly_name")]
        public string FriendlyName { get; set; }

        [DataMember(Name = "hbserver")]
        public string HbServer { get; set; }

        [DataMember(Name = "meta")]
        public MetaMeta Meta { get; set; }

        [DataMember(Name = "status")]
        private string JsonStatus
        {
            // Matching ignores case: "on", "ON" and "On" all give ON; null, empty or any other
            // text gives Unknown.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Status = NcaPeerMetadataStatus.Unknown;
                    return;
                }

                if (value.Equals("on", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Status = NcaPeerMetadataStatus.ON;
                    return;
                }

                if (value.Equals("off", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    Status = NcaPeerMetadataStatus.OFF;
                    return;
                }
                Status = NcaPeerMetadataStatus.Unknown;
            }

            get
            {
                // Writes the enum member name, so a status read as "on" is written back as "ON".
                return Status.ToString();
            }
        }
    }

    [DataContract]
    internal class NcaPeerListItem : NcaPeerMetadata
    {
        [DataMember(Name = "uuid")]
        public string UUID { get; set; }

        /// <summary>
        /// Not read from JSON, so it stays null until code assigns it.
        /// </summary>
        [IgnoreDataMember]
        public NcaDirectoryList Directory_list { get; set; }

    }

    [DataContract]
    internal class MetaMeta
    {
        /// <summary>
        /// Both are kept as strings, not parsed into booleans or enums.
        /// </summary>
        [DataMember(Name = "pairing_status")]
        public string PairingStatus { get; set; }

        [DataMember(Name = "is_known")]
        public string IsKnown { get; set; }
    }
}
