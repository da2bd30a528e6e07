namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
    using System;
    using System.Collections.Generic;
    using Windows.Storage.FileProperties;
    using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
    using Nokia.MetadataProvider.Common;

    internal class ImagePropertiesWrapper : IImageInfo
    {
        #region IImageInfo Members

        public string CameraManufacturer
        {
            get
            {
                return this.InnerProperties.CameraManufacturer;
            }
        }

        public string CameraModel
        {
            get
            {
                return this.InnerProperties.CameraModel;
            }
        }

        public DateTime DateTaken
        {
            get
            {
                return this.InnerProperties.DateTaken.DateTime;
            }
        }

        public uint Height
        {
            get
            {
                return this.InnerProperties.Height;
            }
        }

        public ImageProperties InnerProperties { get; private set; }

        public IEnumerable<string> Keywords
        {
            get
            {
                return this.InnerProperties.Keywords;
            }
        }

        public double? Latitude
        {
            get
            {
                return this.InnerProperties.Latitude;
            }
        }

        public double? Longitude
        {
            get
            {
                return this.InnerProperties.Longitude;
            }
        }

        public PhotoOrientation Orientation
        {
            get
            {
                return this.InnerProperties.Orientation;
            }
        }

        public IEnumerable<string> PeopleNames
        {
            get
            {
                return this.InnerProperties.PeopleNames;
            }
        }

        public uint Rating
        {
            get
            {
                return this.InnerProperties.Rating;
            }
        }

        public string Title
        {
            get
            {
                return this.InnerProperties.Title;
            }
        }

        public uint Width
        {
            get
            {
                return this.InnerProperties.Width;
            }
        }

        #endregion

        #region Constructors

        public ImagePropertiesWrapper(ImageProperties properties)
        {
            Ensure.IsNotNull("properties", properties);

            this.InnerProperties = properties;
        }

        #endregion
    }
}
