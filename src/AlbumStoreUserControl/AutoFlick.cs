/*
 * Drives an AlbumStoreUserControl on its own with a one-second DispatcherTimer. A button added to
 * a CommandBar toggles the mode on and off, and while it is on a DisplayRequest keeps the screen
 * active. Each tick while running does one step of a three-tick cycle: it moves CurrentIndex one
 * step, then injects a synthetic double tap, then another double tap. The control is held only
 * through a weak reference, so this object does not keep it alive, and ticks stop doing work once
 * it is collected. Dispose removes the button, stops the timer and releases the display request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.Data.Xml.Dom;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls.Primitives;

namespace AlbumStoreUserControl
{
    /// <summary>
    /// Provides the AutoFlick functionality for AlbumStoreUserControl.
    /// </summary>
    public class AutoFlick : IDisposable
    {
        /// <summary>
        /// Position in the three-tick cycle; its default value, Flick, makes the first running tick
        /// move the index.
        /// </summary>
        private enum FlickState
        {
            Flick,
            ZoomIn,
            ZoomOut
        };

        DispatcherTimer m_autoFlickTimer;
        bool m_bAutoFlickRunning;
        WeakReference<AlbumStoreUserControl> m_weakUserControl;
        /// <summary>
        /// Step direction, either +1 or -1; it flips when the index reaches either end of the list,
        /// so flicking bounces back and forth.
        /// </summary>
        int m_autoFlickDelta = 1;
        CommandBar m_appBar;
        AppBarButton m_menuItem;
        FlickState m_flickState;
        Windows.System.Display.DisplayRequest m_displayRequest;
        private bool m_disposed;

        /// <summary>
        /// Creates the instance of this class.
        /// </summary>
        /// <param name="userControl">The album store user control to operate on.</param>
        /// <param name="appBar">The App Bar of the application on which to implement AutoFlick.</param>
        /// <param name="startInFlickMode">Whether to start in Flick mode or not.</param>
        public AutoFlick(AlbumStoreUserControl userControl, CommandBar appBar, bool startInFlickMode)
        {
            m_weakUserControl = new WeakReference<AlbumStoreUserControl>(userControl);
            m_appBar = appBar;
            m_bAutoFlickRunning = startInFlickMode;

            m_autoFlickTimer = new DispatcherTimer();
            // 1000 ms, so one tick per second; the timer runs even when AutoFlick is off, and the
            // tick returns early in that case.
            m_autoFlickTimer.Interval = new TimeSpan(1000 * TimeSpan.TicksPerMillisecond);
            m_autoFlickTimer.Tick += m_autoFlickTimer_Tick;
            m_autoFlickTimer.Start();

            string entryName = "AutoFlick";

            if (appBar != null)
            {
                AppBarButton autoFlickMenuItem = null;

                // Matches are only recorded here and removed after the loop, since removing from a
                // collection while enumerating it would break the foreach. Only the last button
                // with this label is removed.
                foreach (var menuItem in m_appBar.SecondaryCommands)
                {
                    AppBarButton appBarItem = (menuItem as AppBarButton);

                    if (appBarItem != null && appBarItem.Label == entryName)
                    {
                        autoFlickMenuItem = appBarItem;
                    }
                }

                if (autoFlickMenuItem != null)
                {
                    m_appBar.SecondaryCommands.Remove(autoFlickMenuItem);
                }

                m_menuItem = new AppBarButton();
                m_menuItem.Label = entryName;
                m_menuItem.Click += ApplicationBarAutoFlickButton_Click;
                m_appBar.SecondaryCommands.Add(m_menuItem);

                // The display request exists only when an app bar was given, which is also the
                // only case where the toggle button exists to use it.
                m_displayRequest = new Windows.System.Display.DisplayRequest();

                if (m_bAutoFlickRunning)
                {
                    m_displayRequest.RequestActive();
                }
            }
        }

        /// <summary>
        /// Dispose method required by IDisposable interface. Frees resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Optional method to allow extended classes to call a Dispose method as well.
        /// </summary>
        /// <param name="disposing">If true, we should dispose our resources, otherwise the
        /// method was called by GC.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second Dispose call releasing the display request twice.
            if (m_disposed)
                return;
            if (disposing)
            {
                if (m_appBar != null && m_menuItem != null)
                {
                    m_appBar.SecondaryCommands.Remove(m_menuItem);
                }

                m_autoFlickTimer.Stop();

                // Release only while running, so every RequestActive is matched by exactly one
                // RequestRelease.
                if (m_bAutoFlickRunning && m_displayRequest != null)
                {
                    m_displayRequest.RequestRelease();
                }
            }
            m_disposed = true;
        }

        private void ApplicationBarAutoFlickButton_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle makes one activate or release call, keeping the display request balanced
            // with the running state.
            m_bAutoFlickRunning = !m_bAutoFlickRunning;

            if (m_bAutoFlickRunning)
            {
                m_displayRequest.RequestActive();
            }
            else
            {
                m_displayRequest.RequestRelease();
            }
        }

        private async void m_autoFlickTimer_Tick(object sender, object e)
        {
            // Puts the toggle button back if something removed it from the bar since the last
            // tick.
            if (m_appBar != null && !m_appBar.SecondaryCommands.Contains(m_menuItem))
            {
                m_appBar.SecondaryCommands.Add(m_menuItem);
            }

            if (!m_bAutoFlickRunning)
            {
                return;
            }

            AlbumStoreUserControl userControl;

            if (!m_weakUserControl.TryGetTarget(out userControl))
            {
                return;
            }

            // Tick after a flick: double tap, then ZoomOut. Tick after that: double tap again,
            // then back to Flick.
            if (m_flickState != FlickState.Flick)
            {   
                if (m_flickState == FlickState.ZoomIn)
                {
                    injectDoubleTap(userControl);
                    m_flickState = FlickState.ZoomOut;
                }
                else
                {
                    injectDoubleTap(userControl);
                    m_flickState = FlickState.Flick;
                }

                return;
            }

            // Flick mode

            if (null != userControl)
            {
                int count = await userControl.ListCountAsync();

                // With zero or one item there is nowhere to move, but the state still moves on to
                // ZoomIn below.
                if (count > 1)
                {
                    int index = userControl.CurrentIndex + m_autoFlickDelta;    // Next index to flick to

                    // Example: count 3, CurrentIndex 2, delta +1 gives index 3, which is clamped
                    // to 2 with delta set to -1. The index stays at 2 for this tick, and the next
                    // flick tick moves it to 1.
                    if (index < 0)
                    {
                        index = 0;
                        m_autoFlickDelta = 1;
                    }
                    else if (index >= count)
                    {
                        index = count - 1;
                        m_autoFlickDelta = -1;
                    }

                    userControl.CurrentIndex = index;
                }
            }

            m_flickState = FlickState.ZoomIn;
        }

        /// <summary>
        /// Feeds the view system two press/release pairs at the same point (100, 100), with
        /// timestamps 0, 100, 200 and 300, so they arrive as two quick taps.
        /// </summary>
        private void injectDoubleTap(AlbumStoreUserControl userControl)
        {
            const uint TIME_OFFSET = 100;

            uint startTime = 0;

            // pressed
            userControl.InternalViewSystem.OnPointerPressedManaged(startTime, 100, 100, 1);
            startTime += TIME_OFFSET;

            // released
            userControl.InternalViewSystem.OnPointerReleasedManaged(startTime, 100, 100, 1);
            startTime += TIME_OFFSET;

            // pressed
            userControl.InternalViewSystem.OnPointerPressedManaged(startTime, 100, 100, 1);
            startTime += TIME_OFFSET;

            // released
            userControl.InternalViewSystem.OnPointerReleasedManaged(startTime, 100, 100, 1);
        }
    }
}
