namespace Nokia.MetadataProvider.Common
{
    using System;
    using System.IO;
    using System.Linq;
    using Extensions;

    /// <summary>
    /// Path utilities.
    /// </summary>
    internal class PathUtil
    {
        /// <summary>
        /// Default separator for folders.
        /// </summary>
        private const string DefaultSeparator = "\\";

        /// <summary>
        /// Path split chars.
        /// </summary>
        private static readonly char[] PathSplitChars = new [] { '\\', '/' };

        /// <summary>
        /// Invalid file name chars.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

        /// <summary>
        /// Invalid file path chars.
        /// </summary>
        private static readonly char[] InvalidFilePathChars = Path.GetInvalidPathChars();

        /// <summary>
        /// Check if a given file name in valid.
        /// </summary>
        /// <param name="fileName">
        /// Filename to check.
        /// </param>
        /// <returns>
        /// True if the file name contains invalid chars, otherwise false.
        /// </returns>
        public static bool FileNameContainsInvalidChars(string fileName)
        {
            if (-1 != fileName.IndexOfAny(InvalidFileNameChars))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if a given file path in valid.
        /// </summary>
        /// <param name="filePath">
        /// Filename to check.
        /// </param>
        /// <returns>
        /// True if the file name contains invalid chars, otherwise false.
        /// </returns>
        public static bool PathContainsInvalidChars(string filePath)
        {
            // Path separators are allowed here, unlike in FileNameContainsInvalidChars.
            if (-1 != filePath.IndexOfAny(InvalidFilePathChars))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the directory name in the provided path.
        /// </summary>
        /// <param name="path">
        /// Path string.
        /// </param>
        /// <returns>
        /// Directory name if seccessfull, otherwise empty string.
        /// </returns>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            var fileName = GetFileName(path);

            // Drops the file name and the separator before it. "a/b/c.jpg" gives "a/b", "c.jpg"
            // gives empty, and "a/b/" gives "a/b" since its file name is empty.
            return fileName.Length == path.Length ? string.Empty : path.Remove(path.Length - fileName.Length - 1);
        }

        /// <summary>
        /// Get the NCA path for a media.
        /// </summary>
        /// <param name="fullPath">
        /// Full path of the media.
        /// </param>
        /// <returns>
        /// NCA path or empty in case of none could be determined.
        /// </returns>
        public static string GetNcaPath(string fullPath)
        {
            // Markers are case-sensitive and use forward slashes only. Pictures is tried before
            // Videos, and the first occurrence wins: "x/fs/Pictures/a/b.jpg" gives "a/b.jpg".
            const string PicturesMarker = "/fs/Pictures/";
            const string VideosMarker = "/fs/Videos/";

            if (string.IsNullOrEmpty(fullPath))
            {
                return string.Empty;
            }

            if (fullPath.Contains(PicturesMarker))
            {
                return fullPath.Substring(fullPath.IndexOf(PicturesMarker) + PicturesMarker.Length);
            }

            if (fullPath.Contains(VideosMarker))
            {
                return fullPath.Substring(fullPath.IndexOf(VideosMarker) + VideosMarker.Length);
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the extension from the provided path.
        /// </summary>
        /// <param name="path">
        /// Path string.
        /// </param>
        /// <param name="removePeriod">
        /// Specifies whether or not to remove the '.' from the extension, if any.
        /// </param>
        /// <returns>
        /// Extension starting with a '.' if <paramref name="removePeriod"/> is false, otherwise without. Empty if no file name is found.
        /// </returns>
        public static string GetExtension(string path, bool removePeriod = true)
        {
            // Keeps case and the leading dot, so "p.JPG" gives ".JPG". A name with no extension
            // gives empty.
            var extension = Path.GetExtension(path);
            if (removePeriod && extension.StartsWith("."))
            {
                extension = extension.Substring(1);
            }

            return extension;
        }

        /// <summary>
        /// Get the file name from the provided path.
        /// </summary>
        /// <param name="path">
        /// Path string.
        /// </param>
        /// <returns>
        /// File name if found, empty if no file name is found.
        /// </returns>
        public static string GetFileName(string path)
        {
            // Whitespace-only input counts as no file name.
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            // Both separators count, so mixed paths work: "a\b/c.jpg" gives "c.jpg". A trailing
            // separator means there is no file name.
            var index = path.LastIndexOfAny(PathSplitChars);
            if (index < 0)
            {
                return path;
            }

            if (index == (path.Length - 1))
            {
                return string.Empty;
            }

            return path.Substring(index + 1);
        }

        /// <summary>
        /// Check whether a path is descendant of another.
        /// </summary>
        /// <param name="startPath">
        /// Start path.
        /// </param>
        /// <param name="descendantPath">
        /// Descendant path to check.
        /// </param>
        /// <returns>
        /// True if descendant, otherwise false.
        /// </returns>
        public static bool IsDescendant(string startPath, string descendantPath)
        {
            if ((string.IsNullOrWhiteSpace(startPath)) || (string.IsNullOrWhiteSpace(descendantPath)))
            {
                return false;
            }

            // Comparison is by segment, so "a/b" has descendant "A/B/c" but not "a/bc". Empty
            // segments are dropped, so "a//b/" splits like "a/b".
            string[] startList = startPath.Trim().Split(PathSplitChars, StringSplitOptions.RemoveEmptyEntries);
            string[] descendantList = descendantPath.Trim().Split(PathSplitChars, StringSplitOptions.RemoveEmptyEntries);

            // The descendant must be strictly deeper, so a path is never its own descendant. A
            // start path made only of separators has no segments and no descendants.
            if ((startList.Length <= 0) || (descendantList.Length <= startList.Length))
            {
                return false;
            }

            for (int i = 0; i < startList.Length; i++)
            {
                if (!startList[i].EqualsIgnoreCase(descendantList[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check whether two paths are ewual.
        /// </summary>
        /// <param name="a">
        /// Path A to compare.
        /// </param>
        /// <param name="b">
        /// Path B to compare.
        /// </param>
        /// <returns>
        /// True if the paths are equal, otherwise false.
        /// </returns>
        public static bool AreEqual(string a, string b)
        {
            if ((string.IsNullOrWhiteSpace(a)) || (string.IsNullOrWhiteSpace(b)))
            {
                return false;
            }

            // Only trailing separators are trimmed and inner ones must match: "a/b/" equals "A/B",
            // but "a\b" does not equal "a/b".
            a = a.Trim().TrimEnd(PathSplitChars);
            b = b.Trim().TrimEnd(PathSplitChars);

            return a.EqualsIgnoreCase(b);
        }
    }
}
