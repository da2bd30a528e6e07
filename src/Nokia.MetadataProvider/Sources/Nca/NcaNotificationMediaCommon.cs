/*
 * Adds to the common notification the source plus the same uri, name, path and is_dir keys as a
 * directory list item; the rich subclasses add a meta object typed for general, picture or video
 * metadata.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Notification directory list item
    /// </summary>
    [DataContract]
    internal class NcaNotificationMediaCommon : NcaNotificationCommon
    {
        [DataMember(Name = "source")]
        public string Source { get; set; }

        [DataMember(Name = "uri")]
        public string Uri { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "is_dir")]
        public bool IsDir { get; set; }

    }
}
