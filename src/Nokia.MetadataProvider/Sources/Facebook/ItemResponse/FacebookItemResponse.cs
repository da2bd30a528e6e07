/*
 * Data contracts for one page of an album's photos from the Graph API. FacebookSource casts the
 * client's reply to FacebookItemResponse and converts each FacebookPhoto into an Item.
 */
namespace Nokia.MetadataProvider.Sources.Facebook.ItemResponse
{
    using System.Runtime.Serialization;
    using Nokia.MetadataProvider.Sources.Facebook.AlbumResponse;

    /// <summary>
    /// A page of Graph API photos.
    /// </summary>
    [DataContract]
    public class FacebookItemResponse
    {
        [DataMember(Name = "data")]
        public System.Collections.Generic.List<FacebookPhoto> Data { get; set; }
        /// <summary>
        /// The same paging type as the album and video pages; its cursor drives the next request in
        /// GetPagesAsync.
        /// </summary>
        [DataMember(Name = "paging")]
        public AlbumRootPaging Paging { get; set; }
    }
    [DataContract]
    public class FacebookPhoto
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
        [DataMember(Name = "updated_time")]
        public string UpdatedTime { get; set; }
        [DataMember(Name = "width")]
        public uint Width { get; set; }
        [DataMember(Name = "height")]
        public uint Height { get; set; }
        /// <summary>
        /// Used both as the Item's Path and as its large thumbnail.
        /// </summary>
        [DataMember(Name = "source")]
        public string Source { get; set; }
        [DataMember(Name = "picture")]
        public string Picture { get; set; }
        /// <summary>
        /// Only the poster's name is read, as the Item's Author; a missing value leaves Author
        /// null.
        /// </summary>
        [DataMember(Name = "from")]
        public AlbumCommentsFrom From { get; set; }
    }
}
