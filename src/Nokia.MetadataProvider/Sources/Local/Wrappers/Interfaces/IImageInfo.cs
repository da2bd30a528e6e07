using Windows.Storage.FileProperties;
using System.Collections.Generic;
using System;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// Only Latitude and Longitude are nullable, and null there means no location. Check both
    /// before using either. DateTaken, Height, Width and Rating are value types, so a missing value
    /// cannot show up as null.
    /// </summary>
    internal interface IImageInfo
    {
        /// <summary>
        /// Manufacturer of the device that was used to take the image.
        /// </summary>
        string CameraManufacturer { get; }

        /// <summary>
        /// Model of the device that was used to take the image.
        /// </summary>
        string CameraModel { get; }

        /// <summary>
        /// Creation time of the photo image.
        /// </summary>
        DateTime DateTaken { get; }

        /// <summary>
        /// Pixel height of the image.
        /// </summary>
        uint Height { get; }

        /// <summary>
        /// Gets the keywords.
        /// </summary>
        /// <value>The keywords.</value>
        IEnumerable<string> Keywords { get; }

        /// <summary>
        /// Latitude of the image.
        /// </summary>
        double? Latitude { get; }

        /// <summary>
        /// Longitude of the image.
        /// </summary>
        double? Longitude { get; }

        /// <summary>
        /// Orientation of the image.
        /// </summary>
        PhotoOrientation Orientation { get; }

        /// <summary>
        /// Gets the people names.
        /// </summary>
        /// <value>The people names.</value>
        IEnumerable<string> PeopleNames { get; }

        /// <summary>
        /// Rating of the source image.
        /// </summary>
        uint Rating { get; }

        /// <summary>
        /// Title of the image.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Pixel width of the image.
        /// </summary>
        uint Width { get; }
    }
}
