/*
 * Shows runtime debug figures and reports render-thread errors for an AlbumAPI instance. A
 * one-second DispatcherTimer copies the native object count, the stored index and list count, the
 * shortened URI and the render thread id into text blocks. UpdateIndexUriAndCount only stores
 * values, and the next tick displays them. Init starts the timer and subscribes to both
 * render-thread exception events, and DeInit undoes both. Either exception goes through
 * showMessageBox, which builds a dialog on the UI dispatcher and shows only one at a time.
 */
using AlbumStoreComp;
using System;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Popups;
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
    public partial class DebugUserControl : UserControl
    {
        #region Private members

        private AlbumAPI m_albumAPI;
        private DispatcherTimer m_DebugPrintTimer;
        private int m_currentIndex;
        private int m_listCount;
        private double m_peakMem;
        private bool m_messageBoxVisible;
        private string m_currentUri;
        #endregion
        public DebugUserControl(AlbumAPI albumAPI)
        {
            // Starts empty so that a tick before any UpdateIndexUriAndCount call shows blank text.
            this.m_currentUri = "";
            this.InitializeComponent();
            m_albumAPI = albumAPI;

            m_DebugPrintTimer = new DispatcherTimer();
            // TicksPerSecond ticks makes the refresh interval exactly one second.
            m_DebugPrintTimer.Interval = new TimeSpan(TimeSpan.TicksPerSecond);
            m_DebugPrintTimer.Tick += m_DebugPrintTimer_Tick;
        }

        public void Init()
        {
            m_DebugPrintTimer.Start();
            m_albumAPI.RenderThreadImageDecodeException += RenderThreadImageDecodeException;
            m_albumAPI.RenderThreadUnhandledException += RenderThreadUnhandledException;
        }

        private void showMessageBox(String title, String fileName, String msg, String extra)
        {
            // Reports that arrive while a dialog is pending or open are dropped, not queued.
            if (!m_messageBoxVisible)
            {
                // Set before dispatching so that a second report arriving before the dialog
                // appears is ignored too.
                m_messageBoxVisible = true;
                Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () =>
                {
                    // For example, msg "bad header", file "a.jpg" and extra "x" give "bad header
                    // (file: a.jpg) (extra: x)".
                    if (fileName != null && fileName.Length > 0)
                        msg = msg + " (file: " + fileName + ")";
                    if (extra != null && extra.Length > 0)
                        msg = msg + " (extra: " + extra + ")";

                    MessageDialog _msgbox = new MessageDialog(msg, title);
                    await _msgbox.ShowAsync();

                    // Cleared only after the dialog is dismissed, which re-enables later reports.
                    m_messageBoxVisible = false;
                });
            }
        }
        private void RenderThreadUnhandledException(object sender, String msg, String extra)
        {
            showMessageBox("Render thread exception", null, msg, extra);
        }
        private void RenderThreadImageDecodeException(object sender, String fileName, String msg, String extra)
        {
            showMessageBox("Image decode exception", fileName, msg, extra);
        }
        public void DeInit()
        {
            m_albumAPI.RenderThreadImageDecodeException -= RenderThreadImageDecodeException;
            m_albumAPI.RenderThreadUnhandledException -= RenderThreadUnhandledException;
            m_DebugPrintTimer.Stop();
        }
        public void UpdateIndexUriAndCount(int index, String uri, int count)
        {
            int length = 30;
            m_currentIndex = index;
            m_currentUri = uri;
            // Keeps the last 30 characters behind "...", so a 40-character URI becomes 33
            // characters.
            if (m_currentUri.Length > length)
                m_currentUri = "..." + m_currentUri.Substring(m_currentUri.Length - length);
            m_listCount = count;
        }
        private void m_DebugPrintTimer_Tick(object sender, object e)
        {
            // Reads the count from ObjectTracker on each tick, so the figure is live rather than
            // stored.
            NativeObjects.Text = ObjectTracker.getObjectCount() + "";
            CurrentIndex.Text = m_currentIndex + " / " + m_listCount;
            CurrentUri.Text = m_currentUri;
            if (m_albumAPI != null)
                RenderThreadId.Text = m_albumAPI.RenderThreadId + "";
        }
    }
}
