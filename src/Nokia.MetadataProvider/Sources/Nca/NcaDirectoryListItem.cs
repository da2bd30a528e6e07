/*
 * Maps one entry of a directory listing; is_dir tells folders from files.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Directory list item for Nca companion app
    /// </summary>
    [DataContract]
    internal class NcaDirectoryListItem
    {
        [DataMember(Name = "uri")]
        public string URI { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "is_dir")]
        public bool IsDir { get; set; }

        /// <summary>
        /// Declared as the base metadata contract; the picture and video notification classes
        /// declare their Meta with the derived contracts instead.
        /// </summary>
        [DataMember(Name = "meta")]
        public NcaDirectoryItemMetadata Meta { get; set; }
    }
}
