/*
 * Data contracts for one page of the user's videos from the Graph API. FacebookSource converts
 * each FacebookVideo into a Video, taking its size from the format list and its duration from the
 * length.
 */
namespace Nokia.MetadataProvider.Sources.Facebook.VideoResponse
{
    using System.Runtime.Serialization;
    using Nokia.MetadataProvider.Sources.Facebook.AlbumResponse;

    /// <summary>
    /// A page of Graph API videos.
    /// </summary>
    [DataContract]
    public class FacebookVideoResponse
    {
        [DataMember(Name = "data")]
        public System.Collections.Generic.List<FacebookVideo> Data { get; set; }
        /// <summary>
        /// The same paging type as the album and photo pages, followed by GetPagesAsync.
        /// </summary>
        [DataMember(Name = "paging")]
        public AlbumRootPaging Paging { get; set; }
    }
    [DataContract]
    public class FacebookVideo
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        /// <summary>
        /// The title falls back to the description and then to the ID, so a video with neither
        /// still has a title.
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "description")]
        public string Description { get; set; }
        [DataMember(Name = "created_time")]
        public string CreatedTime { get; set; }
        [DataMember(Name = "updated_time")]
        public string UpdatedTime { get; set; }
        /// <summary>
        /// Seconds, possibly fractional; for example, 12.5 becomes a Duration of 00:00:12.5.
        /// </summary>
        [DataMember(Name = "length")]
        public double Length { get; set; }
        [DataMember(Name = "source")]
        public string Source { get; set; }
        /// <summary>
        /// The single picture fills both the small and the large thumbnail.
        /// </summary>
        [DataMember(Name = "picture")]
        public string Picture { get; set; }
        /// <summary>
        /// Only the last entry's width and height are used; a missing or empty list gives a 0x0
        /// video.
        /// </summary>
        [DataMember(Name = "format")]
        public System.Collections.Generic.List<FacebookVideoFormat> Format { get; set; }
    }
    [DataContract]
    public class FacebookVideoFormat
    {
        [DataMember(Name = "filter")]
        public string Filter { get; set; }
        [DataMember(Name = "width")]
        public uint Width { get; set; }
        [DataMember(Name = "height")]
        public uint Height { get; set; }
    }
}
