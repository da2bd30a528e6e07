namespace StoryRendererController
{
    /// <summary>
    /// Public static fields, so the host can change them at runtime. DecidePlaybackFile and
    /// IsPhoto/IsVideo read them on every call.
    /// </summary>
    public class Settings
    {
        // This is the switch to disable all saving and sharing
        public static bool EnableSavingAndSharing = true;
        
        // Select between living image, cinemagraph and still image. The order of checking is as follows:
        // - Living image - If EnableLivingImages is on, still image has no Flash fire flag and respective mp4 present, use video
        // - Cinemagraph - If EnableCinemagraphs is on and a respective mp4 present, use video
        // - Static image
        public static bool EnableLivingImages = true;
        /// <summary>
        /// ".mp4.thm" is listed under videos so living-image companions pass IsVideo.
        /// </summary>
        public static bool EnableCinemagraphs = true;

        // Configure Photo/Image filter
        public static string[] SupportedImageFileExtensions = new[] { ".jpg", ".jpeg" };
        // .mp4.thm extension is for A2D living images
        public static string[] SupportedVideoFileExtensions = new[] { ".mp4", ".wmv", ".mp4.thm" };
    }
}
