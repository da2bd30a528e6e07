namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
    using System;
    using System.Collections.Generic;
    using Windows.Storage.FileProperties;
    using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
    using Nokia.MetadataProvider.Common;

    /// <summary>
    /// A wrapper for the ImageProperties object.
    /// </summary>
    internal class ImagePropertiesWrapper : IImageInfo
    {
        #region IImageInfo Members

        /// <summary>
        /// Gets the manufacturer of the camera that took the photo.
        /// </summary>
        public string CameraManufacturer
        {
            get
            {
                return this.InnerProperties.CameraManufacturer;
            }
        }

        /// <summary>
        /// Gets the model of the camera that took the photo.
        /// </summary>
        public string CameraModel
        {
            get
            {
                return this.InnerProperties.CameraModel;
            }
        }

        /// <summary>
        /// Gets the date when the photo was taken.
        /// </summary>
        public DateTime DateTaken
        {
            get
            {
                return this.InnerProperties.DateTaken.DateTime;
            }
        }

        /// <summary>
        /// Gets the height of the photo in pixels.
        /// </summary>
        public uint Height
        {
            get
            {
                return this.InnerProperties.Height;
            }
        }

        /// <summary>
        /// Gets the actual ImageProperties object related to this wrapper.
        /// </summary>
        public ImageProperties InnerProperties { get; private set; }

        /// <summary>
        /// Gets the keywords associated with the photo.
        /// </summary>
        public IEnumerable<string> Keywords
        {
            get
            {
                return this.InnerProperties.Keywords;
            }
        }

        /// <summary>
        /// Gets the latitude where the photo was taken. A null value means that location information is unavailable.
        /// </summary>
        public double? Latitude
        {
            get
            {
                return this.InnerProperties.Latitude;
            }
        }

        /// <summary>
        /// Gets the longitude where the photo was taken. A null value means that location information is unavailable.
        /// </summary>
        public double? Longitude
        {
            get
            {
                return this.InnerProperties.Longitude;
            }
        }

        /// <summary>
        /// Gets a value that indicates the orientation of the photo.
        /// </summary>
        public PhotoOrientation Orientation
        {
            get
            {
                return this.InnerProperties.Orientation;
            }
        }

        /// <summary>
        /// Gets the names of the people tagged in the photo.
        /// </summary>
        public IEnumerable<string> PeopleNames
        {
            get
            {
                return this.InnerProperties.PeopleNames;
            }
        }

        /// <summary>
        /// Gets the star rating of the photo.
        /// </summary>
        public uint Rating
        {
            get
            {
                return this.InnerProperties.Rating;
            }
        }

        /// <summary>
        /// Gets the title of the photo.
        /// </summary>
        public string Title
        {
            get
            {
                return this.InnerProperties.Title;
            }
        }

        /// <summary>
        /// Gets the width of the photo in pixels.
        /// </summary>
        public uint Width
        {
            get
            {
                return this.InnerProperties.Width;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ImagePropertiesWrapper class.
        /// </summary>
        /// <param name="properties">The ImageProperties object related to this wrapper.</param>
        public ImagePropertiesWrapper(ImageProperties properties)
        {
            Ensure.IsNotNull("properties", properties);

            this.InnerProperties = properties;
        }

        #endregion
    }
}
