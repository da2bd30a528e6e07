using Windows.Storage.FileProperties;
using System;
using System.Collections.Generic;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// Bitrate is in bits per second and Duration is a TimeSpan, so size estimates multiply them.
    /// For example, 90 seconds at 2,000,000 bps is 180,000,000 bits, about 22.5 MB. Year is
    /// unsigned and has no null for an unknown year. Only Latitude and Longitude can be null.
    /// </summary>
    internal interface IVideoInfo
    {
        /// <summary>
        /// Bitrate (bits per second) of the source video.
        /// </summary>
        uint Bitrate { get; }

        /// <summary>
        /// Directors of this video.
        /// </summary>
        IEnumerable<string> Directors { get; }

        /// <summary>
        /// Duration of the source video.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Pixel height of this video at default playback.
        /// </summary>
        uint Height { get; }

        /// <summary>
        /// List of keywords.
        /// </summary>
        IEnumerable<string> Keywords { get; }

        /// <summary>
        /// Latitude of this media item.
        /// </summary>
        double? Latitude { get; }

        /// <summary>
        /// Longitude of this media item.
        /// </summary>
        double? Longitude { get; }

        /// <summary>
        /// Orientation of this video.
        /// </summary>
        VideoOrientation Orientation { get; }

        /// <summary>
        /// Producers of this video.
        /// </summary>
        IEnumerable<string> Producers { get; }

        /// <summary>
        /// Copyrighter of this video.
        /// </summary>
        string Publisher { get; }

        /// <summary>
        /// Video rating.
        /// </summary>
        uint Rating { get; }

        /// <summary>
        /// Subtitle of this video.
        /// </summary>
        string Subtitle { get; }

        /// <summary>
        /// Title of this video.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Pixel width of this video at default playback.
        /// </summary>
        uint Width { get; }

        /// <summary>
        /// Writers of this video.
        /// </summary>
        IEnumerable<string> Writers { get; }

        /// <summary>
        /// Year that video was published.
        /// </summary>
        uint Year { get; }
    }
}
