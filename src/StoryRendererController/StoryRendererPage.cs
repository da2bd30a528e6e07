/*
 * Builds its whole layout in code, then prepares and plays the host's story on each navigation to
 * it. OnNavigatedTo keeps only the elements with a playback file, sets overlays and timings, and
 * adds one clip per element with its rendered overlay before playing the audio track. The user can
 * leave during any of these awaits, and the m_navigatedFrom flag stops playback from starting in
 * that case. Buttons and menu entries log an analytics event and pass a message with the current
 * story line to the host's callback; Replay also restarts playback, and Edit also shows or hides
 * the edit panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StoryRendererComponent;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace StoryRendererController
{
    /// <summary>
    /// The page that StoryRendererInterface.Start navigates to: it arranges the host's storyline, picks each
    /// element's playback file, renders the overlays and plays the story on the renderer. Its menu and edit panel
    /// hand the user's choices to the host.
    /// </summary>
    public sealed class StoryRendererPage : Page
    {
        /// <summary>
        /// Pixel size of the overlay bitmap rendered for each element.
        /// </summary>
        private const int OVERLAY_WIDTH = 1280;
        private const int OVERLAY_HEIGHT = 720;

        /// <summary>
        /// Passed to RenderTextIntoBitmap for every element.
        /// </summary>
        private readonly Grid m_overlayContainer = new Grid();
        private readonly SwapChainPanel m_panel = new SwapChainPanel();
        /// <summary>
        /// Stays hidden until the Edit menu entry toggles it.
        /// </summary>
        private readonly StackPanel m_editPanel = new StackPanel { Visibility = Visibility.Collapsed, VerticalAlignment = VerticalAlignment.Bottom };
        private StoryRenderer m_renderer;
        private StoryLine m_storyLine;
        /// <summary>
        /// Set when the page is left, so that OnNavigatedTo won't start playback once its awaits
        /// finish.
        /// </summary>
        private bool m_navigatedFrom;

        public StoryRendererPage()
        {
            Analytics.AnalyticsEvent(Analytics.StoryRendererAnalyticsEvent.StoryRendererPageConstructor);

            m_editPanel.Children.Add(new TextBlock { Text = LocalizedStrings.NLNokiaStorytellerEditHeaderText });
            AddEditButton(LocalizedStrings.NLNokiaStorytellerChangePhotosText, StoryRendererEventMessage.SelectPhotos, Analytics.StoryRendererAnalyticsEvent.EditSelectContentTapped);
            AddEditButton(LocalizedStrings.NLNokiaStorytellerChangeMusicText, StoryRendererEventMessage.SelectMusic, Analytics.StoryRendererAnalyticsEvent.EditSelectMusicTapped);
            AddEditButton(LocalizedStrings.NLNokiaStorytellerRandomiseText, StoryRendererEventMessage.Randomize, Analytics.StoryRendererAnalyticsEvent.EditRandomiseTapped);

            // The overlays are rendered in the container behind the renderer's panel
            var root = new Grid();
            root.Children.Add(m_overlayContainer);
            root.Children.Add(m_panel);
            // Added last, so the edit panel draws on top of the renderer's panel.
            root.Children.Add(m_editPanel);
            Content = root;

            var menu = new CommandBar();
            AddMenuItem(menu, Symbol.Edit, LocalizedStrings.NLNokiaStorytellerEditIconText, (s, e) =>
            {
                // The host is notified on every tap, whether the panel opens or closes.
                m_editPanel.Visibility = m_editPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                RaiseEvent(StoryRendererEventMessage.ShowEditPage, Analytics.StoryRendererAnalyticsEvent.MenuEditItemTapped);
            });
            AddMenuItem(menu, Symbol.Refresh, LocalizedStrings.NLNokiaStorytellerReplayIconText, (s, e) =>
            {
                RaiseEvent(StoryRendererEventMessage.ReplayPressed, Analytics.StoryRendererAnalyticsEvent.MenuReplayItemTapped);
                Analytics.AnalyticsEvent(Analytics.StoryRendererAnalyticsEvent.ReplayStarted);
                // The renderer is null until OnNavigatedTo creates it; before that, Replay only
                // raises the event.
                m_renderer?.Play(m_storyLine.AudioTrackFileName);
            });
            // Save and Share are added only when this setting is on at the time the page is
            // constructed.
            if (Settings.EnableSavingAndSharing)
            {
                AddMenuItem(menu, Symbol.Save, LocalizedStrings.NLNokiaStorytellerSaveIconText, (s, e) =>
                    RaiseEvent(StoryRendererEventMessage.SavePressed, Analytics.StoryRendererAnalyticsEvent.MenuSaveItemTapped));
                AddMenuItem(menu, Symbol.Share, LocalizedStrings.NLNokiaStorytellerShareIconText, (s, e) =>
                    RaiseEvent(StoryRendererEventMessage.SharePressed, Analytics.StoryRendererAnalyticsEvent.MenuShareItemTapped));
            }
            BottomAppBar = menu;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Analytics.AnalyticsEvent(Analytics.StoryRendererAnalyticsEvent.StoryRendererPageNavigatedTo);

            // Read from the shared interface again on every navigation to the page.
            m_storyLine = StoryRendererInterface.Instance.StoryLineObject;
            StoryLine filtered = StoryLineEdit.FilterNullElements(m_storyLine);
            var playbackFiles = new Dictionary<StoryElement, string>();
            foreach (StoryElement element in filtered.StoryElements)
            {
                // Decided one element at a time on a pool thread; an element whose result is null
                // is dropped below.
                playbackFiles[element] = await Task.Run(() => FileDetection.DecidePlaybackFile(element.FileName));
            }
            // m_storyLine keeps its identity; only its elements are replaced, by the kept ones in
            // filtered order.
            m_storyLine.StoryElements.Clear();
            m_storyLine.StoryElements.AddRange(filtered.StoryElements.Where(element => playbackFiles[element] != null));
            // Done after the list is narrowed, so overlays and timings see only the elements that
            // get clips.
            StoryLineEdit.SetOverlays(m_storyLine);
            StoryLineEdit.SetTimings(m_storyLine, m_storyLine.DurationInSeconds);

            // Created only after preparation, so a Replay tap before this point doesn't affect
            // playback.
            m_renderer = new StoryRenderer(m_panel);
            m_renderer.PlaybackFinished += (s, args) => Analytics.AnalyticsEvent(Analytics.StoryRendererAnalyticsEvent.PlaybackFinished);
            foreach (StoryElement element in m_storyLine.StoryElements)
            {
                Bitmap overlay = await OverlayRendering.RenderTextIntoBitmap(m_storyLine, element, OVERLAY_WIDTH, OVERLAY_HEIGHT, m_overlayContainer);
                // Clips are added in story-line order, each with its own file, duration and
                // overlay.
                m_renderer.AddClip(playbackFiles[element], element.Duration, overlay);
            }
            // left while the story was being prepared: nothing is played
            if (m_navigatedFrom)
            {
                return;
            }
            m_renderer.Play(m_storyLine.AudioTrackFileName);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Set before Stop, so an OnNavigatedTo still preparing the story won't start playback.
            m_navigatedFrom = true;
            // Null when the page is left before OnNavigatedTo has created the renderer.
            m_renderer?.Stop();
            // Every departure from the page reports NavigateBack to the host.
            RaiseEvent(StoryRendererEventMessage.NavigateBack, Analytics.StoryRendererAnalyticsEvent.StoryRendererPageNavigatedFrom);
        }

        private void AddEditButton(string label, StoryRendererEventMessage message, Analytics.StoryRendererAnalyticsEvent analyticsEvent)
        {
            var button = new Button { Content = label, HorizontalAlignment = HorizontalAlignment.Stretch };
            // Each button's handler captures its own message and analytics event.
            button.Click += (s, e) => RaiseEvent(message, analyticsEvent);
            m_editPanel.Children.Add(button);
        }

        private static void AddMenuItem(CommandBar menu, Symbol icon, string label, RoutedEventHandler click)
        {
            var item = new AppBarButton { Icon = new SymbolIcon(icon), Label = label };
            item.Click += click;
            menu.PrimaryCommands.Add(item);
        }

        private void RaiseEvent(StoryRendererEventMessage message, Analytics.StoryRendererAnalyticsEvent analyticsEvent)
        {
            Analytics.AnalyticsEvent(analyticsEvent);
            // When the host has set no callback, only the analytics event is logged.
            StoryRendererInterface.Instance.StoryRendererEvent?.Invoke(message, m_storyLine);
        }
    }
}
