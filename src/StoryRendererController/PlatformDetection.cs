/*
 * Exposes platform capability flags through one eagerly created shared instance. The constructor
 * sets all three flags to true, and the private setters keep outside code from changing them.
 */
namespace StoryRendererController
{
    public class PlatformDetection
    {
        private static readonly PlatformDetection m_instance = new PlatformDetection();

        public static PlatformDetection Instance { get { return m_instance; } }
        public bool IsStoryRendererSupported { get; private set; }
        
        public bool IsVideoPlaybackSupported { get; private set; }

        public bool IsBackGroundVideoCreationSupported { get; private set; }

        private PlatformDetection()
        {
            IsStoryRendererSupported = true;
            IsVideoPlaybackSupported = true;
            IsBackGroundVideoCreationSupported = true;
        }
    }
}
