/*
 * Data contracts for the Graph API's album listing. FacebookSource reads pages of FacebookData and
 * turns each one into an Album child of its synthesized root. The date fields stay strings here
 * and are parsed only during that conversion.
 */
namespace Nokia.MetadataProvider.Sources.Facebook.AlbumResponse
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A Graph API album.
    /// </summary>
    [DataContract]
    public class FacebookData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "count")]
        public int Count { get; set; }
        /// <summary>
        /// Parsed by FacebookSource.ParseDate; an unparsable value turns into DateTime.MinValue
        /// instead of failing the listing.
        /// </summary>
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
        [DataMember(Name = "updated_time")]
        public string UpdatedTime { get; set; }
        /// <summary>
        /// The album's web link; it becomes the Album's Path rather than a media URL.
        /// </summary>
        [DataMember(Name = "link")]
        public string Link { get; set; }
        [DataMember(Name = "comments")]
        public FacebookComments Comments { get; set; }
    }
    [DataContract]
    public class FacebookCommentsPaging
    {
        [DataMember(Name = "cursors")]
        public AlbumCursors Cursors { get; set; }
    }
    /// <summary>
    /// Also serves as a photo's "from" object; only its Name is read, as the photo's Author.
    /// </summary>
    [DataContract]
    public class AlbumCommentsFrom
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
    [DataContract]
    public class MessageTag
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "offset")]
        public int Offset { get; set; }
        [DataMember(Name = "length")]
        public int Length { get; set; }
    }
}
