using System;

namespace AlbumStoreUserControl
{
    /// <summary>
    /// Both values are fixed at construction by the private setters. Neither is checked, so a null
    /// URI or a negative index reaches handlers unchanged.
    /// </summary>
    public class IndexChangedEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public string UriString { get; private set; }

        public IndexChangedEventArgs(int input_index, string input_uri)
        {
            this.UriString = input_uri;
            this.Index = input_index;
        }
    }

    public class GoingToSemanticViewEventArgs : EventArgs
    {
        /// <summary>
        /// Contains the Image type that is display by the AlbumViewer or
        /// VideoViewer for an image or a video. The type requested will be
        /// a LowSpecImageSource if SemanticZoom was initiated by a PinchSensor
        /// or ImageSource if SemanticZoom was initiated by an ManualSensor (the button)
        /// </summary>
        public Windows.UI.Xaml.Controls.Image Screenshot { get; private set; }

        /// <summary>
        /// Constructor. Initializes members
        /// </summary>
        public GoingToSemanticViewEventArgs(Windows.UI.Xaml.Controls.Image screenshot)
        {
            this.Screenshot = screenshot;
        }
    }

    public class CaptionEnabledEventArgs : EventArgs
    {
        public bool IsEnabled { get; private set; }

        public CaptionEnabledEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }

    public class CaptionChangedEventArgs : EventArgs
    {
        public string CaptionText { get; private set; }

        public CaptionChangedEventArgs(string captionText)
        {
            CaptionText = captionText;
        }
    }

    public class SaveStateEventArgs : EventArgs
    {
        /// <summary>
        /// Typed as object, so handlers must cast it back to whatever type the raiser stored.
        /// </summary>
        public object State { get; private set;}

        public SaveStateEventArgs(object state)
        {
            State = state;
        }
    }

    public class ContentRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// Removed content is identified only by its URI string. Unlike IndexChangedEventArgs, no
        /// index is carried.
        /// </summary>
        public string Uri { get; private set; }

        public ContentRemovedEventArgs(string uri)
        {
            Uri = uri;
        }
    }
}
