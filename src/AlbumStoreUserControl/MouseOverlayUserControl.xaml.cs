/*
 * Shows an overlay of navigation buttons that fades in on request and fades out again once it has
 * stayed fully shown for the timer's interval with no further FadeIn call. The constructor wires
 * the storyboards' Completed events so that a finished fade-in starts the DispatcherTimer and a
 * finished fade-out collapses the control. Two flags keep a running fade from being restarted, and
 * each fade stops the other's storyboard before it begins. Button clicks become events: the flick
 * buttons pass the click on, and the arrow, plus and minus buttons raise OnKeyCommand with a
 * matching VirtualKey.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace AlbumStoreUserControl
{
    public sealed partial class MouseOverlayUserControl : UserControl
    {
        /// <summary>
        /// TimeSpan ticks are 100 ns each, so 20,000,000 ticks gives the timer an interval of 2
        /// seconds.
        /// </summary>
        private const long m_fadeOutDelay = 20000000L;

        public event EventHandler<KeyCommandEventArgs> OnKeyCommand;
        public event EventHandler<RoutedEventArgs> OnFlickToNext;
        public event EventHandler<RoutedEventArgs> OnFlickToPrevious;

        /// <summary>
        /// True from FadeInStoryboard.Begin until the fade-in completes or FadeOut cancels it, so a
        /// second FadeIn call does not restart the running animation.
        /// </summary>
        private bool m_fadeInActive;
        /// <summary>
        /// Same role for the fade-out: set when FadeOutStoryboard begins, cleared when it completes
        /// or FadeIn stops it.
        /// </summary>
        private bool m_FadeOutActive;

        private DispatcherTimer m_fadeOutTimer;

        public MouseOverlayUserControl()
        {
            m_fadeOutTimer = new DispatcherTimer();

		    InitializeComponent();
            // Starting collapsed at opacity 0 lets the first FadeIn pass its Opacity < 1 check.
            Visibility = Visibility.Collapsed;
            Opacity = 0.0f;

            m_fadeOutTimer.Interval = new TimeSpan(MouseOverlayUserControl.m_fadeOutDelay);
            // The timer only starts through resetTimer, from FadeIn or after a completed fade-in.
            m_fadeOutTimer.Tick += m_fadeOutTimerTriggered;

            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;

            FadeOutStoryboard.Completed += this.FadeOutCompleted;
            FadeInStoryboard.Completed += this.FadeInCompleted;
        }

        /// <summary>
        /// When the fade animation has completed, the control becomes Collapsed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Object"/> instance containing the event data.</param>
        private void FadeOutCompleted(Object sender, Object e)
        {
            m_FadeOutActive = false;
            Visibility = Visibility.Collapsed;
            // The control is now collapsed, so no pending tick should call FadeOut again.
            m_fadeOutTimer.Stop();
        }

        /// <summary>
        /// Fades the in completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Object"/> instance containing the event data.</param>
        private void FadeInCompleted(Object sender, Object e)
        {
            m_fadeInActive = false;
            // The countdown to the automatic fade-out begins once the control is fully shown.
            resetTimer();
        }

        private void resetTimer()
        {
            m_fadeOutTimer.Stop();
            // Stop followed by Start restarts the interval from zero, so each call pushes the
            // fade-out a full 2 seconds later.
            m_fadeOutTimer.Start();
        }

        /// <summary>
        /// Handler for an opacity of 100% for a certain time
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Object"/> instance containing the event data.</param>
        void m_fadeOutTimerTriggered(Object sender, Object e)
        {
            // Stopping makes the timer one-shot, so FadeOut runs once per countdown.
            m_fadeOutTimer.Stop();
            FadeOut();
        }

        public void FadeIn()
        {
            // The timer is reset even when the fade-in itself is skipped, so repeated FadeIn calls
            // while shown keep the overlay up.
            resetTimer();
            //Only start a fade in when the control is currently not visiable
            if (Opacity < 1 && !m_fadeInActive)
            {
                //delete the fadeout storyboard anyway
                FadeOutStoryboard.Stop();
                // Clearing the flag here is needed because a stopped storyboard does not reach
                // FadeOutCompleted, which would otherwise clear it.
                m_FadeOutActive = false;
                //make the MouseOverlay visible
                Visibility = Visibility.Visible;
                m_fadeInActive = true;
                FadeInStoryboard.Begin();
            }
        }

        public void FadeOut()
        {
            //Only start a fade out when the control is not collapsed
            if (Opacity > 0 && !m_FadeOutActive)
            {
                //delete the fadein storyboard anyway
                FadeInStoryboard.Stop();
                // A cancelled fade-in never reaches FadeInCompleted, so its flag is cleared here.
                m_fadeInActive = false;
                m_FadeOutActive = true;
                FadeOutStoryboard.Begin();
            }
        }

        internal void SetPrevButtonVisibility(Visibility newVisibility)
        {
            SetButtonVisibility(PreviousButton, newVisibility);
        }
        internal void SetNextButtonVisibility(Visibility newVisibility)
        {
            SetButtonVisibility(NextButton, newVisibility);
        }
        private void FlickToPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            if (OnFlickToPrevious != null)
                OnFlickToPrevious(sender, e);
        }

        private void FlickToNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnFlickToNext != null)
                OnFlickToNext(sender, e);
    }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            // Each direction button maps to one VirtualKey, so subscribers can treat the click
            // like the matching key press.
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Right));
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Left));
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Up));
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Down));
        }

        private void PlusButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Add));
        }

        private void MinusButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnKeyCommand != null)
                OnKeyCommand(sender, new KeyCommandEventArgs(VirtualKey.Subtract));
        }

        private void SetButtonVisibility(Button button, Visibility newVisibility)
        {
            // The Visibility property is written only when the requested value differs from the
            // current one.
            if (button.Visibility != newVisibility)
            {
                button.Visibility = newVisibility;
            }
        }
    }
}
