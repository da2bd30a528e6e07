using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace StoryRendererController
{ 
    public enum StoryRendererEventMessage
    {
        SelectPhotos,
        SelectMusic,
        VideoSaved,
        Randomize,
        SavePressed,
        SharePressed,
        ReplayPressed,
        ShowEditPage,
        NavigateBack
    };

    public delegate void StoryRendererEventHandler(StoryRendererEventMessage message, object data);
    public delegate void StoryRendererAnalyticsEventHandler(string message);
}
