/*
 * Extends the item metadata with the extra keys of a video entry, such as album, artist, genre and
 * duration. Numeric counts are exposed as uint but read through private int properties bearing the
 * JSON names, which turn a negative value into 0.
 */
using System.Runtime.Serialization;

namespace Nokia.MetadataProvider.Sources.Nca
{
    [DataContract]
    internal class NcaDirectoryVideoMetadata : NcaDirectoryItemMetadata
    {
        [DataMember(Name = "album")]
        public string Album { get; set; }

        [DataMember(Name = "album_artist")]
        public string AlbumArtist { get; set; }

        [DataMember(Name = "artist")]
        public string Artist { get; set; }

        /// <summary>
        /// Ignored by the serializer; its value comes only through BitRateContract below.
        /// </summary>
        [IgnoreDataMember]
        public uint BitRate { get; set; }

        /// <summary>
        /// Private members marked DataMember are still read and written by the DataContract
        /// serializer, which is how the bit_rate key reaches this int property.
        /// </summary>
        [DataMember(Name = "bit_rate")]
        private int BitRateContract
        {
            // For example, a bit_rate of -1 gives BitRate 0, while 128000 stays 128000.
            set { BitRate = (uint)(value >= 0 ? value : 0); }

            get { return (int)BitRate; }
        }

        [IgnoreDataMember]
        public uint CDTrackNumber { get; set; }

        [DataMember(Name = "cd_track_num")]
        private int CDTrackNumberContract
        {
            set { CDTrackNumber = (uint)(value >= 0 ? value : 0); }

            get { return (int)CDTrackNumber; }
        }

        [DataMember(Name = "compilation")]
        public string Compilation { get; set; }

        [DataMember(Name = "composer")]
        public string Composer { get; set; }

        [IgnoreDataMember]
        public uint DiscNumber { get; set; }

        [DataMember(Name = "disc_number")]
        private int DiscNumberContract
        {
            set { DiscNumber = (uint)(value >= 0 ? value : 0); }

            get { return (int)DiscNumber; }
        }

        /// <summary>
        /// Kept as the received string, not parsed into a TimeSpan.
        /// </summary>
        [DataMember(Name = "duration")]
        public string Duration { get; set; }

        [DataMember(Name = "genre")]
        public string Genre { get; set; }

        [DataMember(Name = "location")]
        public string Location { get; set; }

        [IgnoreDataMember]
        public uint TrackCount { get; set; }

        [DataMember(Name = "num_tracks")]
        private int TrackCountContract
        {
            set { TrackCount = (uint)(value >= 0 ? value : 0); }

            get { return (int)TrackCount; }
        }

        [DataMember(Name = "writer")]
        public string Writer { get; set; }

        [IgnoreDataMember]
        public uint Year { get; set; }

        /// <summary>
        /// Same clamping as the other counts: a year of -1 is stored as 0.
        /// </summary>
        [DataMember(Name = "year")]
        private int YearContract
        {
            set { Year = (uint)(value >= 0 ? value : 0); }

            get { return (int)Year; }
        }
    }
}
