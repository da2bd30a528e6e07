/*
 * Looks up localized UI strings. It prefers a resource manager supplied by the host application
 * and otherwise uses the component's own resource subtree. The static properties wrap fixed keys
 * for use as labels.
 */
using System;
using Windows.UI.Xaml.Resources;
using Windows.ApplicationModel.Resources;

namespace StoryRendererController
{
    public class LocalizedStrings
    {
        public static string GetString(string id)
        {
            // When the host's manager is set, it replaces the built-in resources entirely. The
            // component's own subtree is then never consulted.
            var rm = StoryRendererInterface.Instance.AppResManager;

            string ret = null;

            if (rm == null)
            {
                // The loader is fetched on every call, not cached.
                var resourceLoader = ResourceLoader.GetForCurrentView("StoryRendererController/Resources");

                ret = resourceLoader.GetString(id);
            }
            else
            {
                ret = rm.GetString(id);
            }

            // A missing entry comes back null or empty and is replaced by the key itself, so a key
            // "Foo" with no resource displays as "Foo".
            if (String.IsNullOrEmpty(ret))
            {
                return id;
            }
            else
            {
                return ret;
            }
        }

        // Label properties
        public static string NLNokiaStorytellerEditIconText
        {
            // Each label property calls GetString on every read. Nothing is cached, so a changed
            // host manager takes effect on the next access.
            get { return GetString("NLNokiaStorytellerEditIconText"); }
        }

        public static string NLNokiaStorytellerReplayIconText
        {
            get { return GetString("NLNokiaStorytellerReplayIconText"); }
        }

        public static string NLNokiaStorytellerSaveIconText
        {
            get { return GetString("NLNokiaStorytellerSaveIconText"); }
        }

        public static string NLNokiaStorytellerShareIconText
        {
            get { return GetString("NLNokiaStorytellerShareIconText"); }
        }

        public static string NLNokiaStorytellerSavingVideoSharedText
        {
            get { return GetString("NLNokiaStorytellerSavingVideoSharedText"); }
        }

        public static string NLNokiaStorytellerSavingVideoText
        {
            get { return GetString("NLNokiaStorytellerSavingVideoText"); }
        }

        public static string NLNokiaStorytellerEditHeaderText
        {
            get { return GetString("NLNokiaStorytellerEditHeaderText"); }
        }

        public static string NLNokiaStorytellerChangeMusicText
        {
            get { return GetString("NLNokiaStorytellerChangeMusicText"); }
        }

        public static string NLNokiaStorytellerChangePhotosText
        {
            get { return GetString("NLNokiaStorytellerChangePhotosText"); }
        }

        public static string NLNokiaStorytellerRandomiseText
        {
            get { return GetString("NLNokiaStorytellerRandomiseText"); }
        }

        public static string ResourceFlowDirection
        {
            // Returns the resource text as a plain string; no conversion to a flow direction value
            // happens here.
            get
            {
                return GetString("ResourceFlowDirection");
            }
        }
    }
}
