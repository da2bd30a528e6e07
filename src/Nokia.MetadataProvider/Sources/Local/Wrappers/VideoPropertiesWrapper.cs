namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
    using System;
    using System.Collections.Generic;
    using Windows.Storage.FileProperties;
    using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
    using Nokia.MetadataProvider.Extensions;
    using Nokia.MetadataProvider.Common;

    /// <summary>
    /// A wrapper for the VideoProperties object.
    /// </summary>
    internal class VideoPropertiesWrapper : IVideoInfo
    {
        #region IVideoInfo Members

        /// <summary>
        /// Gets the bit rate of the video in bps.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public uint Bitrate
        {
            get
            {
                return this.InnerProperties.Bitrate;
            }
        }

        /// <summary>
        /// Gets the directors list for a movie.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public IEnumerable<string> Directors
        {
            get
            {
                return this.InnerProperties.Directors;
            }
        }

        /// <summary>
        /// Gets the duration of the video.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public TimeSpan Duration
        {
            get
            {
                return this.InnerProperties.Duration;
            }
        }

        /// <summary>
        /// Gets the height of the video in pixels.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public uint Height
        {
            get
            {
                return this.InnerProperties.Height;
            }
        }

        /// <summary>
        /// Gets the actual VideoProperties object related to this wrapper.
        /// </summary>
        public VideoProperties InnerProperties { get; private set; }

        /// <summary>
        /// Gets an array that contains the keywords associated with the video.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public IEnumerable<string> Keywords
        {
            get
            {
                return this.InnerProperties.Keywords;
            }
        }

        /// <summary>
        /// Gets the latitude where the video was created.  A null value means that location
        /// information is unavailable.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public double? Latitude
        {
            get
            {
                return this.InnerProperties.Latitude;
            }
        }

        /// <summary>
        /// Gets the longitude where the video was created.  A null value means that location
        /// information is unavailable.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public double? Longitude
        {
            get
            {
                return this.InnerProperties.Longitude;
            }
        }

        /// <summary>
        /// Gets a value that indicates the orientation of the video.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public VideoOrientation Orientation
        {
            get
            {
                return this.InnerProperties.Orientation;
            }
        }

        /// <summary>
        /// Gets the producers of the video.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public IEnumerable<string> Producers
        {
            get
            {
                return this.InnerProperties.Producers;
            }

        }

        /// <summary>
        /// Gets the name of the company or person that published the file.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public string Publisher
        {
            get
            {
                return this.InnerProperties.Publisher;
            }
        }

        /// <summary>
        /// Gets the star rating of the video.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public uint Rating
        {
            get
            {
                return this.InnerProperties.Rating;
            }
        }

        /// <summary>
        /// Gets the subtitle of the video file.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public string Subtitle
        {
            get
            {
                return this.InnerProperties.Subtitle;
            }
        }

        /// <summary>
        /// Gets the title of the video file.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public string Title
        {
            get
            {
                return this.InnerProperties.Title;
            }
        }

        /// <summary>
        /// Gets the width of the video in pixels.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public uint Width
        {
            get
            {
                return this.InnerProperties.Width;
            }
        }

        /// <summary>
        /// Gets the authors of the video file. For example, the writer of the script.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public IEnumerable<string> Writers
        {
            get
            {
                return this.InnerProperties.Writers;
            }
        }

        /// <summary>
        /// Gets the year the video was created.
        /// </summary>
        /// <remarks>
        /// This property is read-only.
        /// </remarks>
        public uint Year
        {
            get
            {
                return this.InnerProperties.Year;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the VideoPropertiesWrapper class.
        /// </summary>
        /// <param name="properties">The VideoProperties object related to this wrapper.</param>
        public VideoPropertiesWrapper(VideoProperties properties)
        {
            Ensure.IsNotNull("properties",properties);

            this.InnerProperties = properties;
        }

        #endregion
    }
}
