/*
 * Reports named user and lifecycle events to an analytics callback that the host application may
 * register on the shared StoryRendererInterface instance. Events are dropped when no callback is
 * set.
 */
namespace StoryRendererController
{
    public class Analytics
    {
        public enum StoryRendererAnalyticsEvent
        {
            Started,
            ReplayStarted,
            PlaybackFinished,
            VideoSaved,
            ShowShareMediaTask,
            StoryRendererPageConstructor,
            StoryRendererPageNavigatedTo,
            StoryRendererPageNavigatedFrom,
            MenuEditItemTapped,
            MenuReplayItemTapped,
            MenuShareItemTapped,
            MenuSaveItemTapped,
            EditSelectMusicTapped,
            EditSelectContentTapped,
            EditRandomiseTapped
        }

        public static void AnalyticsEvent(StoryRendererAnalyticsEvent name)
        {
            // Call application provider analytics event call
            if (StoryRendererInterface.Instance.AnalyticsEvent != null)
            {
                // The callback receives the enum member's name as text, so MenuShareItemTapped
                // arrives as "MenuShareItemTapped".
                StoryRendererInterface.Instance.AnalyticsEvent(name.ToString());
            }
        }
    }
}
