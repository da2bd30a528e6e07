namespace Nokia.MetadataProvider.Common
{
    using System;
    using System.Linq;
    using Nokia.MetadataProvider.Extensions;

    /// <summary>
    /// Tells, by the extension of a file name, whether the OS can show the file.
    /// </summary>
    internal static class FileTypes
    {
        /// <summary>
        /// Image extensions: the descriptions of <see cref="FileExtension"/>.
        /// </summary>
        private static readonly string[] ImageExtensions = Enum.GetValues(typeof(FileExtension)).Cast<FileExtension>().Select(e => e.GetDescription()).ToArray();

        /// <summary>
        /// Video extensions that the phone serves.
        /// </summary>
        private static readonly string[] VideoExtensions = new[] { ".mp4", ".m4v", ".mov", ".wmv", ".avi", ".3gp", ".3g2" };

        public static bool IsOsSupportedImageFile(string name)
        {
            // A FileExtension member without a Description adds an empty entry, which would match
            // names with no extension.
            return HasExtension(name, ImageExtensions);
        }

        public static bool IsOsSupportedVideoFile(string name)
        {
            return HasExtension(name, VideoExtensions);
        }

        public static bool IsOsSupportedMediaFile(string name)
        {
            return IsOsSupportedImageFile(name) || IsOsSupportedVideoFile(name);
        }

        /// <summary>
        /// Matching is exact against the lowercased extension, so list entries must be lowercase
        /// and dotted. "a.JPG" matches ".jpg", but "a.jpg.bak" does not.
        /// </summary>
        private static bool HasExtension(string name, string[] extensions)
        {
            return extensions.Contains(PathUtil.GetExtension(name, false).ToLowerInvariant());
        }
    }
}
