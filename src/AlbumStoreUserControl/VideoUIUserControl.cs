using System;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using System.Globalization;
using System.Linq;
using Windows.UI.Xaml.Data;
using AlbumStoreComp;


namespace AlbumStoreUserControl
{
    public partial class VideoUIUserControl : UserControl, IValueConverter
    {
        /// <summary>
        /// Volume is a dependency property so FadeUpVolumeStoryboard can animate it. Each change is
        /// forwarded to m_albumAPI.VideoVolume by OnVolumeChanged. The default of 0.0 is not
        /// forwarded, because registration does not invoke the callback.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(VideoUIUserControl), new PropertyMetadata(0.0, OnVolumeChanged));

        bool m_fadeUpVolume; // Flag when FadeUpVolume request

        bool mOutAnimationRunning; // Animating out

        bool m_scrubbingWhilePlaying; // True if user is scrubbing while media is playing

        bool m_scrubbedWhileEnded; // True if user has scrubbed while ended so will update UI even when ended

        const string CINEMAGRAPH_VIDEO = "_cinemagraph.mp4.thm";

        AlbumAPI m_albumAPI;

        DisplayRequest m_displayRequest;

        bool m_displayRequestActive; // True while m_displayRequest holds an active request

        static BitmapImage _pauseIcon;
        static BitmapImage _pauseIconPressed;
        static BitmapImage _playIcon;
        static BitmapImage _playIconPressed;

        Slider m_pressedSlider; // Touched/pressed top/bottom slider

        public VideoUIUserControl(AlbumStoreComp.AlbumAPI albumAPI)
        {
            // A fade-up is pending from the start. Real current time is shown until
            // CompositionTarget_Rendering clears m_scrubbedWhileEnded.
            m_fadeUpVolume = true;
            m_scrubbedWhileEnded = true;

            InitializeComponent();

            // Cache icons
            _pauseIcon = new BitmapImage(new Uri(BtnPlayPausePortrait.BaseUri, "/AlbumUserControl.Assets/Assets/Icons/icon_pause_nor.png"));
            // Static and reassigned on each construction. The icon checks compare Source by
            // reference, so Source must hold these exact instances.
            _pauseIconPressed = new BitmapImage(new Uri(BtnPlayPausePortrait.BaseUri, "/AlbumUserControl.Assets/Assets/Icons/icon_pause_prs.png"));
            _playIcon = new BitmapImage(new Uri(BtnPlayPausePortrait.BaseUri, "/AlbumUserControl.Assets/Assets/Icons/icon_play_nor.png"));
            _playIconPressed = new BitmapImage(new Uri(BtnPlayPausePortrait.BaseUri, "/AlbumUserControl.Assets/Assets/Icons/icon_play_prs.png"));

            // Save the API
            m_albumAPI = albumAPI;

            // Let the input pass through to the PinchPanel
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;
            // Both out-animations share one completion handler, which hides the control and clears
            // mOutAnimationRunning.
            FadeOutStoryboard.Completed += OutAnimation_Completed;
            SlideOutStoryboard.Completed += OutAnimation_Completed;

            timelineSliderLandscape.ThumbToolTipValueConverter = this;
            timelineSliderPortrait.ThumbToolTipValueConverter = this;

            PointerEventHandler pePressed = new PointerEventHandler(slider_PointerPressed);
            // Passing true makes the handler run even when the Slider has already marked the
            // pointer event handled.
            timelineSliderLandscape.AddHandler(UIElement.PointerPressedEvent, pePressed, true);
            timelineSliderPortrait.AddHandler(UIElement.PointerPressedEvent, pePressed, true);

            PointerEventHandler peMoved = new PointerEventHandler(slider_PointerMoved);
            timelineSliderLandscape.AddHandler(UIElement.PointerMovedEvent, peMoved, true);
            timelineSliderPortrait.AddHandler(UIElement.PointerMovedEvent, peMoved, true);

            PointerEventHandler peCaptureLost = new PointerEventHandler(slider_PointerCaptureLost);
            timelineSliderLandscape.AddHandler(UIElement.PointerCaptureLostEvent, peCaptureLost, true);
            timelineSliderPortrait.AddHandler(UIElement.PointerCaptureLostEvent, peCaptureLost, true);

            mOutAnimationRunning = false;

            m_displayRequest = new DisplayRequest();
        }

        public void Init()
        {
            m_albumAPI.OnVideoMediaEvent += m_albumAPI_OnVideoMediaEvent;
        }

        public void DeInit()
        {
            m_albumAPI.OnVideoMediaEvent -= m_albumAPI_OnVideoMediaEvent;
            // Also drops the per-frame handler, so no rendering callbacks arrive after DeInit.
            Windows.UI.Xaml.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        /// <summary>
        /// OnMediaEvent - handle on media event callback
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="eventCode">the event code</param>
        private async void m_albumAPI_OnVideoMediaEvent(object sender, MediaEventType eventCode)
        {
            // DisplayRequest and the Rendering subscription are used on the UI thread, so the work
            // is marshalled there.
            await Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
            {
                // Request active when started, once
                if ((eventCode == MediaEventType.SourceOpen || eventCode == MediaEventType.Playing) && !m_displayRequestActive)
                {
                    m_displayRequest.RequestActive();
                    m_displayRequestActive = true;
                }
                // Request release when paused or stopped, if requested
                else if ((eventCode == MediaEventType.Paused || eventCode == MediaEventType.Stopped) && m_displayRequestActive)
                {
                    m_displayRequest.RequestRelease();
                    m_displayRequestActive = false;
                }
                // Removing first keeps a single subscription, since removing an absent handler has
                // no effect. Every media event restarts per-frame UI updates.
                Windows.UI.Xaml.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
                Windows.UI.Xaml.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
            });
        }

        /// <summary>
        /// slider_PointerPressed - slider has been touched/pressed
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the the pointer event arguments</param>
        private void slider_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Identify the pressed slider
            m_pressedSlider = sender as Slider;

            // If user has scrubbed top or bottom slider update time when scrubbing handles
            if (m_pressedSlider != null)
            {
                // If scrubbing after ended then always update time on UI
                if (m_albumAPI.VideoIsEnded)
                {
                    m_scrubbedWhileEnded = true;
                }

                // Playback is paused during the drag so the video does not move the position under
                // the thumb. It resumes in slider_PointerCaptureLost.
                if (IsPlaying)
                {
                    m_scrubbingWhilePlaying = true;
                    m_albumAPI.VideoIsPlaying = false;
                }
            }
        }

        /// <summary>
        /// slider_PointerMoved - slider is being dragged with pressure
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the pointer event arguments</param>
        private void slider_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (m_pressedSlider != null)
            {
                // Seeks on every move, to the slider's current value.
                m_albumAPI.VideoCurrentTime = m_pressedSlider.Value;
            }
        }

        /// <summary>
        /// slider_PointerCaptureLost - the slider is no longer being pressed
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the pointer event arguments</param>
        private void slider_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            // User has stopped scrubbing
            if (m_pressedSlider != null)
            {
                m_albumAPI.VideoCurrentTime = m_pressedSlider.Value;

                // If playing when user started scrubbing then resume playing
                if (m_scrubbingWhilePlaying)
                {
                    m_scrubbingWhilePlaying = false;
                    m_albumAPI.VideoIsPlaying = true;
                }
            }

            // Cleared in every case, so UpdateVideoUI resumes driving the thumb from the video
            // position.
            m_pressedSlider = null;
        }

        private void CompositionTarget_Rendering(object sender, object e)
        {
            // Once IsPlaying is true we can clear m_scrubbedWhileEnded - do it here so we update time until we were actualy playing
            if (!m_albumAPI.VideoIsEnded || m_albumAPI.VideoIsPlaying)
            {
                m_scrubbedWhileEnded = false;
            }

            // Do pending FadeUpVolume from rendering loop to get first few frames to show at 0 volume
            if (m_fadeUpVolume && m_albumAPI.VideoIsPlaying)
            {
                m_fadeUpVolume = false;
                Volume = 0.0;
                FadeUpVolumeStoryboard.Begin();
            }

            if (Visible)
            {
                UpdateVideoUI();
            }

            // Checked after the UI update, so the final frame shows the paused state before the
            // handler unsubscribes itself.
            if (!m_albumAPI.VideoIsPlaying)
            {
                // Stop rendering
                Windows.UI.Xaml.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }

        /// <summary>
        /// Convert method
        /// Formats time in seconds to a string of the format mm:ss or hh:mm:ss if longer than an hour
        /// </summary>
        /// <param name="value">time in seconds since start</param>
        /// <param name="targetType">string</param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns>formatted time string</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Going through ToString accepts any boxed numeric type. A non-numeric value throws
            // FormatException.
            return getFormattedTimeString(double.Parse(value.ToString()));
        }

        /// <summary>
        /// ConvertBack method
        /// Not used to convert back a string to an integer
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // The tooltip converter is one-way only.
            return null;
        }

        private string getFormattedTimeString(double doubleTime)
        {
            // Fractional seconds are truncated, so 59.9 shows as 00:59.
            int time = (int)doubleTime;

            // For example, 3725 s is 1 h 2 m 5 s. Negative times, or 24 hours or more, make the
            // DateTime constructor throw ArgumentOutOfRangeException.
            DateTime resultDate = new DateTime(1970, 1, 1, time / 3600, (time / 60) % 60, time % 60);

            string timeString;

            if (resultDate.Hour > 0)
            {
                timeString = resultDate.ToString("hh:mm:ss");
            }
            else
            {
                timeString = resultDate.ToString("mm:ss");
            }

            return timeString;
        }

        /// <summary>
        /// UpdateVideoUI - update the video UI
        /// </summary>
        private void UpdateVideoUI()
        {
            // Get stuff we need to update the UI

            double videoDuration = m_albumAPI.VideoDuration;
            double videoCurrentTime = m_albumAPI.VideoCurrentTime;
            bool buttonPressed = (BtnPlayPauseLandscape.IsPressed || BtnPlayPausePortrait.IsPressed);
            bool isPlaying = m_albumAPI.VideoIsPlaying;

            // Ensure thumb and time range is between 0 and duration

            if (double.IsNaN(videoDuration))
            {
                videoDuration = 0.0;
            }

            // Ensure thumb and time range is between 0 and duration

            if (double.IsNaN(videoCurrentTime))
            {
                videoCurrentTime = 0.0;
            }

            // If ended and user hasn't been scrubbing time ignore currentTime and set it to duration, to avoid seconds
            // being unnaturally added to the currentTime.

            if (m_albumAPI.VideoIsEnded && !m_scrubbedWhileEnded)
            {
                // Shows the duration as the final time instead of whatever the player reports
                // after it ended.
                videoCurrentTime = videoDuration;
            }

            // Format time of media - convert to string

            string stringDuration = getFormattedTimeString(videoDuration);
            string stringCurrentTime = getFormattedTimeString(videoCurrentTime);

            string stringTime = stringCurrentTime + " / " + stringDuration;

            // Update times

            if (CurrentTimePortrait.Text != stringTime)
            {
                CurrentTimePortrait.Text = stringTime;
                CurrentTimeLandscape.Text = stringTime;
            }

            // Update play/pause button - handles updating pressed state of the play/pause

            ImageSource newPlayPauseSource = null;

            // Visual state for the play/pause button

            // When pressed select the pressed versions of the button according to if playing or not
            if (!buttonPressed)
            {
                // When playing media play pause button should show pause icon
                if (isPlaying)
                {
                    newPlayPauseSource = _pauseIcon;
                }
                // When not playing media play pause button should show play icon
                else
                {
                    newPlayPauseSource = _playIcon;
                }
            }
            // On button press if media is not playing and normal play icon is selected show pressed play icon
            else if (ImagePlayPausePortrait.Source == _playIcon)
            {
                newPlayPauseSource = _playIconPressed;
            }
            // On button press if media is playing and normal pause icon is selected show pressed pause icon
            else if (ImagePlayPausePortrait.Source == _pauseIcon)
            {
                newPlayPauseSource = _pauseIconPressed;
            }

            // If a new play/pause icon is to be set then update both landscape and portrait images
            if ((newPlayPauseSource != null) && (newPlayPauseSource != ImagePlayPausePortrait.Source))
            {
                ImagePlayPausePortrait.Source = newPlayPauseSource;
                ImagePlayPauseLandscape.Source = newPlayPauseSource;
            }

            // Set Slider maximum, in v8.0 this causes current value to reset so set only when changed - now update both landscape and portrait values
            if (timelineSliderPortrait.Maximum != videoDuration)
            {
                timelineSliderPortrait.Maximum = videoDuration;
                timelineSliderLandscape.Maximum = videoDuration;
            }

            // Set the timeline slider thumb to the current time only if non on slider is pressed
            if ((m_pressedSlider == null) && (timelineSliderPortrait.Value != videoCurrentTime))
            {
                timelineSliderPortrait.Value = videoCurrentTime;
                timelineSliderLandscape.Value = videoCurrentTime;
            }
        }

        /// <summary>
        /// BtnPlayPause_Click - handle play/pause toggle
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event arguments</param>
        private void BtnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            ImageSource newPlayPauseSource;

            // If not playing then play else pause

            if ((ImagePlayPausePortrait.Source == _playIcon) || (ImagePlayPausePortrait.Source == _playIconPressed))
            {
                newPlayPauseSource = _pauseIcon;

                m_albumAPI.PlayVideo();
            }
            else
            {
                m_albumAPI.PauseVideo();

                newPlayPauseSource = _playIcon;
            }

            // Now set both landscape and portrait source the same

            ImagePlayPausePortrait.Source = newPlayPauseSource;
            ImagePlayPauseLandscape.Source = newPlayPauseSource;
        }

        /// <summary>
        /// Videos Volume Property
        /// This is entirely for FadeUpVolume to work as you cna't animate from within UpdateUI or CompositionRendering.
        /// </summary>
        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        // When the Volume changes, pass it on to the video
        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered with this type as owner, so d is a VideoUIUserControl
            // here.
            VideoUIUserControl source = d as VideoUIUserControl;

            double newVol = (double)e.NewValue;
 
            source.m_albumAPI.VideoVolume = newVol;
        }

        /// <summary>
        /// IsPlaying property - returns if m_api is playing
        /// </summary>
        public bool IsPlaying
        {
           get { return m_albumAPI.VideoIsPlaying; }
        }

        public CultureInfo Locale { get; set; } 

        /// <summary>
        /// Animates and fades in the video ui and show icon state
        /// </summary>
        public void FadeIn()
        {
            // Cinemagraphs and non-playable items never show the controls.
            if (!Visible && m_albumAPI.CurrentIsPlayableMedia && !CurrentIsCinemagraph)
            {
                Opacity = 1.0;

                // Reset slide position of video UI
                viewTranslateTransform.X = 0;

                // Need to run animation once to get UI into correct state
                Visible = true;

                // Start UI fade in
                FadeInStoryboard.Begin();
            }
        }

        /// <summary>
        /// Animates out the video ui"
        /// </summary>
        public void SlideOut()
        {
            // Prevents a second out-animation from starting. mOutAnimationRunning is cleared in
            // OutAnimation_Completed.
            if ((Visible) && (!mOutAnimationRunning))
            {
                mOutAnimationRunning = true;

                SlideOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Animates out the video ui"
        /// </summary>
        public void FadeOut()
        {
            if ((Visible) && (!mOutAnimationRunning))
            {
                mOutAnimationRunning = true;

                FadeOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Flags FadeUpVolume when the video has started playing, it failed to animate from start so moved to rendering loop
        /// </summary>
        public void FadeUpVolume()
        {
            m_fadeUpVolume = true;
        }
            
        private void OutAnimation_Completed(object sender, object e)
        {
            // Hide the video button once the animation is complete
            Visible = false;

            mOutAnimationRunning = false;
        }

        public void SetOrientation(Windows.Graphics.Display.DisplayOrientations orientation, Rect windowBounds)
        {
            if ((orientation == DisplayOrientations.Portrait) || (orientation == DisplayOrientations.PortraitFlipped))
            {
                Height = windowBounds.Height;
                Width = windowBounds.Width;

                LandscapeLayout.Visibility = Visibility.Collapsed;
                PortraitLayout.Visibility = Visibility.Visible;
            }
            else
            {
                Height = windowBounds.Height;
                Width = windowBounds.Width;

                LandscapeLayout.Visibility = Visibility.Visible;
                PortraitLayout.Visibility = Visibility.Collapsed;
            }

            // Slides the control out by its full width, so it must be set after Width.
            SlideOutAnimation.To = -1.0 * Width;
        }

        public bool IsControlHit(Point point)
        {
            if (!Visible)
            {
                return false;
            }

            var controlsHit = Windows.UI.Xaml.Media.VisualTreeHelper.FindElementsInHostCoordinates(point, this);
            // The point is in host coordinates. The result is true if any element inside this
            // control is under it.
            return controlsHit.Count() > 0;
        }  

        public bool CurrentIsCinemagraph 
        {
            get
            {
                try
                {
                    string uri = m_albumAPI.GetCurrentUri();
                    // Case-insensitive suffix match. Any exception from the API is treated as not
                    // a cinemagraph.
                    return uri != null && uri.ToLower().EndsWith(CINEMAGRAPH_VIDEO);
                }
                catch
                {
                    return false;
                }
            }
        }

    private bool Visible
        {
            get
            {
                return (Visibility == Visibility.Visible);
            }
            set
            {
                bool visibility = (Visibility == Visibility.Visible);

                if (visibility != value)
                {
                    if (value)
                    {
                        Visibility = Visibility.Visible;

                        // Refreshes at once on show, so stale time or icon state isn't displayed
                        // until the next frame.
                        UpdateVideoUI();
                    }
                    else
                    {
                        Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void BtnPlayPause_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (!m_albumAPI.VideoIsPlaying)
            {
                // The play button was hit so register for rendering to update UI to represent play_nor state
                // This way we don't have to register for rendering all the time, this saves battery and maintains UI responsiveness
                Windows.UI.Xaml.Media.CompositionTarget.Rendering -= CompositionTarget_Rendering;
                // Remove then add keeps one subscription. The handler runs for at least one frame
                // and unsubscribes itself if playback hasn't started.
                Windows.UI.Xaml.Media.CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }
    }
}
