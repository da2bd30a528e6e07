/*
 * Maps one page of a directory listing: the listing's type and uuid, the total count, the offset
 * of this page and its items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaDirectoryList
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "uuid")]
        public string UUID { get; set; }

        [DataMember(Name = "total")]
        public uint Total { get; set; }

        [DataMember(Name = "offset")]
        public uint Offset { get; set; }

        [DataMember(Name = "notificationUrl")]
        public string NotificationUrl { get; set; }

        /// <summary>
        /// Stays null when the key is absent, since the property has no initializer.
        /// </summary>
        [DataMember(Name = "items")]
        public List<NcaDirectoryListItem> Items { get; set; }
    }
}
