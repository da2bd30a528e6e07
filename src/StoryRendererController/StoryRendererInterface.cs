/*
 * Single shared entry point for starting the renderer: Start records a Started analytics event and
 * navigates the given page's frame to StoryRendererPage, doing nothing for a null page. The story
 * line, resource manager and event handlers are plain public members that callers assign.
 */
using Windows.UI.Xaml.Controls;

namespace StoryRendererController
{
    public class StoryRendererInterface
    {
        private static readonly StoryRendererInterface instance = new StoryRendererInterface();

        public static StoryRendererInterface Instance
        {
            get { return instance; }
        }

        public StoryRendererEventHandler StoryRendererEvent;

        public StoryRendererAnalyticsEventHandler AnalyticsEvent;

        public void Start(Page currentPage)
        {
            if (currentPage != null)
            {
                Analytics.AnalyticsEvent(Analytics.StoryRendererAnalyticsEvent.Started);
                currentPage.Frame.Navigate(typeof(StoryRendererPage));
            }
        }

        public StoryLine StoryLineObject
        {
            get;
            set;
        }

        public System.Resources.ResourceManager AppResManager
        {
            get;
            set;
        }
    }
}
