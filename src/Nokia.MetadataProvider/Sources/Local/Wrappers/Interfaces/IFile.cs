using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// Check IsImage or IsVideo first, then call only the matching info method.
    /// </summary>
    internal interface IFile : IItem
    {
        /// <summary>
        /// Returns if file is an image.
        /// </summary>
        bool IsImage { get; }

        /// <summary>
        /// Returns if file is a video.
        /// </summary>
        bool IsVideo { get; }

        /// <summary>
        /// Returns image info if this is an image.
        /// </summary>
        Task<IImageInfo> GetImageInfoAsync();

        /// <summary>
        /// Returns video info if this is a video.
        /// </summary>
        Task<IVideoInfo> GetVideoInfoAsync();
    }
}
