/*
 * Declares the story renderer's event kinds and the two callback signatures that deliver them.
 */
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

    /// <summary>
    /// Data is typed as object, so handlers must cast it according to the message received.
    /// </summary>
    public delegate void StoryRendererEventHandler(StoryRendererEventMessage message, object data);
    public delegate void StoryRendererAnalyticsEventHandler(string message);
}
