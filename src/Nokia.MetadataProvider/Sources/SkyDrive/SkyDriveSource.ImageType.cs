using Microsoft.Live;
using Nokia.MetadataProvider.Utilities.Logging;
using Windows.Data.Json;
using Windows.Foundation;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Class for browsing SkyDrive resources and some social media (Facebook) resources. 
    /// </summary>
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        /// <summary>
        /// Enumeration for SkyDrive image types.
        /// </summary>
        public enum SkyDriveImageType : int
        {
            /// <summary>
            /// Explicit values fix each member's integer, so reordering the members keeps the
            /// numbers they compare and store as.
            /// </summary>
            Normal = 0,
            Album = 1,
            Thumbnail = 2,
            Full = 3
        };
    }
}
