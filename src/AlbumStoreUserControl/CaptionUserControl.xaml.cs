/*
 * A UWP control that shows an editable photo caption above a capture-date line and animates itself
 * in and out. Focus events drive editing: gaining focus clears the placeholder or selects the
 * saved text and switches to the editing look. Losing focus saves the trimmed text, restyles the
 * caption or placeholder, and raises OnCaptionChanged when the saved caption changed. Both out
 * animations end in one shared handler that collapses the control and clears mOutAnimationRunning,
 * the flag that keeps another out animation from starting early. While the control is loaded,
 * window size changes pick a visual state.
 */
using Windows.Foundation;
using Windows.System.Display;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using System;
using System.Linq;
using Windows.UI.Xaml.Media.Animation;
using System.Globalization;
using Windows.Graphics.Display;


namespace AlbumStoreUserControl
{
    public sealed partial class CaptionUserControl : UserControl
    {
        /// <summary>
        /// Caption and date swap these sizes: whichever line is the main line gets the large size,
        /// and the other gets the small size.
        /// </summary>
        private const int SMALL_FONT_SIZE_PORTRAIT = 18;
        private const int LARGE_FONT_SIZE_PORTRAIT = 27;

        private const int SMALL_FONT_SIZE_LANDSCAPE = 18;
        private const int LARGE_FONT_SIZE_LANDSCAPE = 27;

        private const float SOLID_OPACITY = 1.0f;
        /// <summary>
        /// The caption box uses this opacity while it shows the placeholder label, and the date
        /// uses it while a real caption is shown.
        /// </summary>
        private const float TRANSPARENT_OPACITY = 0.5f;

        public event EventHandler<CaptionChangedEventArgs> OnCaptionChanged;
        public event EventHandler<EventArgs> OnBackPressed;

        /// <summary>
        /// TimeSpan counts 100-nanosecond ticks, so 10,000,000 ticks make a one-second interval.
        /// </summary>
        private const long m_blockFadeOutTime = 10000000;
        private DispatcherTimer m_blockFadeOutTimer = new DispatcherTimer();
        /// <summary>
        /// Set when SlideOut or FadeOut starts a storyboard and cleared in OutAnimation_Completed,
        /// so a second out call during a running animation does nothing.
        /// </summary>
        private bool mOutAnimationRunning;

        /// <summary>
        /// The saved caption, empty while the placeholder shows; the text box may hold the
        /// placeholder or unsaved edits, so comparisons and the change event use this field.
        /// </summary>
        private string m_captionText = string.Empty;
        /// <summary>
        /// FadeOut does nothing while this is set; the timer tick clears it.
        /// </summary>
        private bool m_blockFadeOut;

        public CaptionUserControl()
        {
            this.InitializeComponent();

            this.VerticalAlignment = VerticalAlignment.Top;
            this.HorizontalAlignment = HorizontalAlignment.Left;

            m_blockFadeOutTimer.Interval = new TimeSpan(m_blockFadeOutTime);
            m_blockFadeOutTimer.Tick += BlockFadeOutTimer_Tick;
            FadeOutStoryboard.Completed += OutAnimation_Completed;
            SlideOutStoryboard.Completed += OutAnimation_Completed;
            CaptionTextBox.GotFocus += CaptionGotFocus;
            CaptionTextBox.LostFocus += PortraitCaptionLostFocus;
            Loaded += CaptionLoaded;
            Unloaded += CaptionUnloaded;
            m_blockFadeOut = false;

            this.mOutAnimationRunning = false;

            // Must be set before ResetText, which copies this label into the text box.
            AddCaptionLabel = "add caption";

            ResetText();
        }

        /// <summary>
        /// Recomputes the visual state from the new window width.
        /// </summary>
        private void WindowSizeChanged(object sender, WindowSizeChangedEventArgs e)
        {
            Size size = e.Size;
            this.UpdateCaptionViewState(size.Width);
        }

        /// <summary>
        /// The window handler is attached here and removed on unload, so it runs only while the
        /// control is in the visual tree.
        /// </summary>
        private void CaptionLoaded(object sender, object e)
        {
            Window.Current.SizeChanged += WindowSizeChanged;
            this.UpdateCaptionViewState(Window.Current.Bounds.Width);
        }

        private void CaptionUnloaded(object sender, object e)
        {
            Window.Current.SizeChanged -= WindowSizeChanged;
        }

        private void BlockFadeOutTimer_Tick(object sender, object e)
        {
            m_blockFadeOutTimer.Stop();
            m_blockFadeOut = false;
        }

        /// <summary>
        /// An empty saved caption means the box shows the placeholder, so the box is cleared;
        /// otherwise all text is selected so typing replaces it.
        /// </summary>
        public void CaptionGotFocus(object sender, object e)
        {
            if (string.IsNullOrEmpty(m_captionText))
            {
                ClearTextBox();
            }
            else
            {
                SelectAllText();
            }
            captionStateIsEditing(true);
        }

        private void ClearTextBox()
        {
            this.CaptionTextBox.Text = string.Empty;
        }

        private void SelectAllText()
        {
            this.CaptionTextBox.SelectAll();
        }

        /// <summary>
        /// Saves whatever the box holds. If the user focuses and leaves without typing, the box is
        /// empty, the saved caption is empty, and captionTextUpdated restores the placeholder.
        /// </summary>
        public void PortraitCaptionLostFocus(object sender, object e)
        {
            SaveCaption(CaptionTextBox.Text);
        }

        /// <summary>
        /// Lets callers commit an edit in progress without waiting for focus loss; does nothing
        /// when not editing.
        /// </summary>
        public void SaveCaptionIfEditing()
        {
            if (this.IsEditing)
            {
                String textFromCaption = this.CaptionTextBox.Text;
                if (textFromCaption != null)
                {
                    SaveCaption(textFromCaption);
                }
            }
        }

        /// <summary>
        /// The editing look is cleared first, so the font sizes and opacity set by
        /// captionTextUpdated are the ones that remain.
        /// </summary>
        private void SaveCaption(string caption)
        {
            captionStateIsEditing(false);

            captionTextUpdated(caption);
        }

        /// <summary>
        /// Enabling lets the text box take pointer input and makes the cover ignore it; disabling
        /// does the reverse. The cover takes the text box height so both span the same area.
        /// </summary>
        public bool CaptionEditingEnabled
        {
            set
            {
                this.CaptionTextBox.IsHitTestVisible = value;
                this.CaptionCover.IsHitTestVisible = !value;
                this.CaptionCover.Height = this.CaptionTextBox.Height;
            }
            get
            {
                return this.CaptionTextBox.IsHitTestVisible;
            }
        }

        /// <summary>
        /// Entering editing sets colours, both font sizes and opacity. Leaving editing only
        /// restores the colours, and captionTextUpdated then sets sizes and opacity.
        /// </summary>
        private void captionStateIsEditing(bool editing)
        {
            if (editing)
            {
                this.IsEditing = true;
                this.CaptionTextBox.Background = new SolidColorBrush(Windows.UI.Colors.White);
                this.CaptionTextBox.Foreground = new SolidColorBrush(Windows.UI.Colors.Black);
                this.CaptionTextBox.FontSize = LARGE_FONT_SIZE_PORTRAIT;

                this.CaptureDateText.FontSize = SMALL_FONT_SIZE_PORTRAIT;

                this.CaptionTextBox.Opacity = SOLID_OPACITY;
            }
            else
            {
                this.IsEditing = false;
                this.CaptionTextBox.Background = new SolidColorBrush(Windows.UI.Colors.Transparent);
                this.CaptionTextBox.Foreground = new SolidColorBrush(Windows.UI.Colors.White);
            }
        }

        /// <summary>
        /// Trailing whitespace is trimmed before comparing. With saved "Beach", input "Beach  "
        /// matches, so no event fires. Input "   " becomes empty, clears the caption, shows the
        /// placeholder and raises the event with an empty string. Empty input with an empty saved
        /// caption raises no event but restores the placeholder.
        /// </summary>
        private void captionTextUpdated(string text)
        {
            this.m_blockFadeOutTimer.Start();
            text = text.TrimEnd(null);

            if (text != m_captionText)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    SetCaptionText(text);
                    gotoLargeCaptionText();
                }
                else
                {
                    m_captionText = string.Empty;
                    ResetText();
                }
                if (OnCaptionChanged != null)
                {
                    // The event carries the stored caption after the update, so it holds the
                    // trimmed text or an empty string.
                    this.OnCaptionChanged(this, new CaptionChangedEventArgs(this.m_captionText));
                }
            }
            else if (string.IsNullOrEmpty(text))
            {
                ResetText();
            }
        }

        /// <summary>
        /// Makes the caption the main line and dims the date beneath it.
        /// </summary>
        private void gotoLargeCaptionText()
        {
            CaptionTextBox.FontSize = LARGE_FONT_SIZE_PORTRAIT;
            CaptionTextBox.Opacity = SOLID_OPACITY;
            CaptureDateText.FontSize = SMALL_FONT_SIZE_PORTRAIT;
            CaptureDateText.Opacity = TRANSPARENT_OPACITY;
        }

        /// <summary>
        /// Shows the placeholder and makes the date the main line. It leaves m_captionText
        /// unchanged, so callers clear it themselves.
        /// </summary>
        public void ResetText()
        {
            CaptionTextBox.Text = this.AddCaptionLabel;
            CaptionTextBox.Opacity = TRANSPARENT_OPACITY;
            CaptionTextBox.FontSize = SMALL_FONT_SIZE_PORTRAIT;

            this.CaptureDateText.FontSize = LARGE_FONT_SIZE_PORTRAIT;
            this.CaptureDateText.Opacity = SOLID_OPACITY;
        }

        public bool IsEditing
        {
            get; private set;
        }

        public string AddCaptionLabel
        {
            get;
            set;
        }

        public Color CaptionColor
        {
            set
            {
                this.SetBackgroundGradient(value, value);
            }
        }

        /// <summary>
        /// Builds a vertical gradient from stop1 at the top to stop2 at the bottom. CaptionColor
        /// passes one colour twice, which gives a solid fill.
        /// </summary>
        public void SetBackgroundGradient(Color stop1, Color stop2)
        {
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();
            linearGradientBrush.StartPoint = new Point(0.5, 0);
            linearGradientBrush.EndPoint = new Point(0.5, 1);

            linearGradientBrush.GradientStops.Add(new GradientStop { Color = stop1, Offset = 0 });
            linearGradientBrush.GradientStops.Add(new GradientStop { Color = stop2, Offset = 1 });

            this.CaptionBottomGrid.Background = linearGradientBrush;
        }

        /// <summary>
        /// The format joins the locale's short date and short time patterns with ", ", for example
        /// "M/d/yyyy, h:mm tt" in en-US. If Locale is unset, it is fixed to the current culture the
        /// first time this setter runs.
        /// </summary>
        public DateTime CaptureDate
        {
            set
            {
                string dateFormatted = "";

                if (this.Locale == null)
                {
                    this.Locale = CultureInfo.CurrentCulture;
                }

                var dateString = this.Locale.DateTimeFormat.ShortDatePattern;
                dateString += ", ";
                dateString += this.Locale.DateTimeFormat.ShortTimePattern;

                dateFormatted = value.ToString(dateString, this.Locale);

                this.CaptureDateText.Text = dateFormatted;
            }
        }

        public Color DateColor
        {
            set
            {
                this.CaptureDateText.Foreground = new SolidColorBrush(value);
            }
        }

        public string CaptureLocation {
            set { }
            get { return ""; }
        }

        /// <summary>
        /// A programmatic set does not trim the text, start the timer or raise OnCaptionChanged. A
        /// null or empty value shows the placeholder.
        /// </summary>
        public string CaptionText
        {
            set
            {
                if (value == null || value.Length == 0)
                {
                    m_captionText = string.Empty;
                    ResetText();
                }
                else
                {
                    this.SetCaptionText(value);
                    gotoLargeCaptionText();
                }
            }
            get
            {
                return this.m_captionText;
            }
        }

        public void FadeIn()
        {
            if (this.Visibility != Visibility.Visible)
            {
                if (MainLayout.Visibility != Visibility.Visible && this.IsWidthTooSmallForLandscapeCaptions(Window.Current.Bounds.Width))
                {
                    return;
                }
                // Opacity starts at 0 and the slide offset is reset, so the fade-in starts from
                // transparent and undoes any earlier slide-out position.
                this.CaptionTextBox.IsEnabled = true;
                this.Opacity = 0;
                this.viewTranslateTransform.X = 0;
                this.Visibility = Visibility.Visible;
                FadeInStoryboard.Begin();
            }
        }

        /// <summary>
        /// Skipped when the control is already collapsed or an out animation is running.
        /// </summary>
        public void SlideOut()
        {
            if (this.Visibility != Visibility.Collapsed && !this.mOutAnimationRunning)
            {
                this.mOutAnimationRunning = true;
                SlideOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Same guards as SlideOut, and it is also skipped while m_blockFadeOut is set.
        /// </summary>
        public void FadeOut()
        {
            if (this.Visibility != Visibility.Collapsed && !this.mOutAnimationRunning && !this.m_blockFadeOut)
            {
                this.mOutAnimationRunning = true;
                FadeOutStoryboard.Begin();
            }
        }

        public void FullScreenBackgroundOn()
        {
            this.CaptionBottomGrid.Visibility = Visibility.Visible;
        }

        public void FullScreenBackgroundOff()
        {
            this.CaptionBottomGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disabling the text box keeps the hidden control from taking focus. Clearing the flag
        /// lets the next out animation start.
        /// </summary>
        private void OutAnimation_Completed(object sender, object e)
        {
            this.CaptionTextBox.IsEnabled = false;
            this.Visibility = Visibility.Collapsed;
            this.mOutAnimationRunning = false;
        }

        /// <summary>
        /// Resizes the control to the window and sets the slide target to minus the new width, so
        /// the slide-out moves the control fully past the left edge. An edit in progress gets focus
        /// back, and a visible control replays the fade-in.
        /// </summary>
        public void SetOrientation(Windows.Graphics.Display.DisplayOrientations orientation, Rect windowBounds)
        {
            this.Height = windowBounds.Height;
            this.Width = windowBounds.Width;

            if (this.IsEditing)
            {
                this.CaptionTextBox.Focus(FocusState.Programmatic);
            }
            
            this.SlideOutAnimation.To = -this.Width;

            if (this.Visibility == Visibility.Visible)
            {
                FadeInStoryboard.Begin();
            }

        }

        /// <summary>
        /// Hit-tests the point against this control's own subtree; any element found counts as a
        /// hit. A collapsed control returns false without a search.
        /// </summary>
        public bool IsControlHit(Point point)
        {
            if (this.Visibility == Visibility.Collapsed)
            {
                return false;
            }

            var listOfObjects = VisualTreeHelper.FindElementsInHostCoordinates(point, this);
            return listOfObjects.Count() > 0;
        }

        /// <summary>
        /// Forwards the back button click to OnBackPressed subscribers, if there are any.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnBackPressed != null)
            {
                this.OnBackPressed(this, new EventArgs());
            }
        }

        private bool IsWidthTooSmallForLandscapeCaptions(double width)
        {
            return false;
        }

        public Style BackButtonStyle
        {
            get
            {
                return this.BackButton.Style;
            }
            set
            {
                this.BackButton.Style = value;
            }
        }

        public System.Globalization.CultureInfo Locale
        {
            set;
            get;
        }



        /// <summary>
        /// Switches between the "Small" and "Large" visual states with no transition animation.
        /// </summary>
        void UpdateCaptionViewState(double width)
        {
            if (IsWidthTooSmallForLandscapeCaptions(width))
            {
                VisualStateManager.GoToState(this, "Small", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Large", false);
            }
        }

        /// <summary>
        /// Updates both the text box and the saved caption. Callers apply the styling afterwards.
        /// </summary>
        private void SetCaptionText(String captionText)
        {
            this.CaptionTextBox.Text = captionText;
            this.m_captionText = captionText;
        }
    }
}
