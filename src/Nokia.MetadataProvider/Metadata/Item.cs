using System;

namespace Nokia.MetadataProvider.Metadata
{
    /// <summary>
    /// Item
    /// </summary>
    public class Item : Media
    {
        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <value>
        /// The author.
        /// </value>
        public string Author
        {
            get;
            // Setters and the constructor are internal, so only this assembly creates and fills an
            // Item; code outside sees it read-only.
            internal set;
        }

        /// <summary>
        /// Gets the checksum that identifies the item on its source.
        /// </summary>
        public string Checksum
        {
            get;
            // Identifies the item on its source; it is only as unique as that source makes it.
            internal set;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the camera manufacturer.
        /// </summary>
        /// <value>
        /// The camera manufacturer.
        /// </value>
        public string CameraManufacturer
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the camera model.
        /// </summary>
        /// <value>
        /// The camera model.
        /// </value>
        public string CameraModel
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <value>
        /// The size of the file.
        /// </value>
        public UInt64 FileSize
        {
            get;
            // Unsigned 64-bit, so sizes past 4 GB fit.
            internal set;
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public UInt32 Height
        {
            get;
            // Unsigned, and 0 when never set.
            internal set;
        }

        /// <summary>
        /// Gets the relative path to thumbnail.
        /// </summary>
        /// <value>
        /// The thumbnail path.
        /// </value>
        public string LargeThumbnailPath
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        public double? Latitude
        {
            get;
            // Nullable so that a missing position stays distinct from 0, which is a valid
            // latitude.
            internal set;
        }

        /// <summary>
        /// Gets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        public double? Longitude
        {
            get;
            // Nullable for the same reason: 0 is a valid longitude.
            internal set;
        }

        /// <summary>
        /// Gets the people.
        /// </summary>
        /// <value>The people.</value>
        public string[] People
        {
            get;
            // Null when never set; nothing here defaults it to an empty array.
            internal set;
        }

        /// <summary>
        /// Gets the rating.
        /// </summary>
        /// <value>
        /// The rating.
        /// </value>
        public string Rating
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the relative path to small thumbnail.
        /// </summary>
        /// <value>
        /// The small thumbnail path.
        /// </value>
        public string SmallThumbnailPath
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the taken.
        /// </summary>
        /// <value>The taken.</value>
        public DateTime Taken
        {
            get;
            // When unset this is default(DateTime), which is DateTime.MinValue.
            internal set;
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public UInt32 Width
        {
            get;
            internal set;
        }

        /// <summary>
        /// Internal constructor
        /// </summary>
        internal Item()
        {
            // Intentionally blank
        }
    }
}
