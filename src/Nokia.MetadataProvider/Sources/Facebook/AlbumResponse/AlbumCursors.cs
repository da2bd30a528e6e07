/*
 * Data contract types that map the JSON of an album listing and of a comment list, each a list of
 * data entries with paging cursors. Each property binds to the key named in its DataMember
 * attribute, so a property can be renamed freely, but changing a Name stops that field from
 * binding.
 */
namespace Nokia.MetadataProvider.Sources.Facebook.AlbumResponse
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AlbumCursors
    {
        /// <summary>
        /// Cursors are kept as plain strings and not parsed here.
        /// </summary>
        [DataMember(Name = "after")]
        public string After { get; set; }
        [DataMember(Name = "before")]
        public string Before { get; set; }
    }
    [DataContract]
    public class AlbumRootPaging
    {
        [DataMember(Name = "cursors")]
        public AlbumCursors Cursors { get; set; }
    }
    [DataContract]
    public class FacebookAlbumResponse
    {
        [DataMember(Name = "data")]
        public System.Collections.Generic.List<FacebookData> Data { get; set; }
        [DataMember(Name = "paging")]
        public AlbumRootPaging Paging { get; set; }
    }
    [DataContract]
    public class FacebookComments
    {
        [DataMember(Name = "data")]
        public System.Collections.Generic.List<FacebookCommentsData> Data { get; set; }
        [DataMember(Name = "paging")]
        public FacebookCommentsPaging Paging { get; set; }
    }
    [DataContract]
    public class FacebookCommentsData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "from")]
        public AlbumCommentsFrom From { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "can_remove")]
        public bool CanRemove { get; set; }
        /// <summary>
        /// Kept as the raw string from the JSON; no date parsing happens in this type.
        /// </summary>
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
        /// <summary>
        /// A key missing from the JSON leaves the default 0, as it leaves false for the bools.
        /// </summary>
        [DataMember(Name = "like_count")]
        public int LikeCount { get; set; }
        [DataMember(Name = "user_likes")]
        public bool UserLikes { get; set; }
        [DataMember(Name = "message_tags")]
        public System.Collections.Generic.List<MessageTag> MessageTags { get; set; }
    }
}
