/*
 * Hosts a native album renderer (AlbumAPI) inside a XAML control. The control passes pointer and
 * key input to the renderer and draws frames from the composition Rendering event when the
 * renderer asks for one. On top of the renderer it layers a caption, video controls, a mouse
 * navigation overlay, a play button and an optional debug view. SetContent has to run first: it
 * builds the SwapChainPanel once, hooks the renderer's callbacks, hands over the content list and
 * start index, and starts rendering. After that, renderer callbacks such as index selection, flick
 * start and semantic zoom update shared state (m_showUI, m_selectedIndex, m_isInFlick), and
 * several of them post their XAML work through the Dispatcher. Two DispatcherTimers open short
 * windows: one in which hiding the UI is ignored and one in which orientation changes are
 * deferred.
 */
using AlbumStoreComp;

using ManagedUtils;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;

using Windows.ApplicationModel.Core;
using Windows.Devices.Input;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;

using AlbumUserControlInterface;

using Node = System.Collections.Generic.KeyValuePair<string, string>;
using Route = System.Collections.Generic.Dictionary<string, string>;
using RouteInterface = System.Collections.Generic.IDictionary<string, string>;

namespace AlbumStoreUserControl
{
    public partial class AlbumStoreUserControl : UserControl
    {
        /// <summary>
        /// TimeSpan ticks are 100 ns, so 10,000,000 ticks is one second. During that second after a
        /// caption edit, hideUI returns without doing anything.
        /// </summary>
        private const long m_blockHideUITime = 10000000;
        /// <summary>
        /// 15,000,000 ticks is 1.5 seconds. For that long after SetContent, StoreOrientation only
        /// records the requested orientation; the timer tick applies it afterwards.
        /// </summary>
        private const long m_blockOrientationChangeTime = 15000000;
        /// <summary>
        /// Alpha byte of the flat black caption background used for videos: 0x33 is 51 of 255,
        /// about 20% opacity.
        /// </summary>
        private const int VIDEO_BACKGROUND = 0x33;
        /// <summary>
        /// Alpha at the start of the photo caption gradient: 0x66 is 102 of 255, about 40% opacity.
        /// DefaultCaptionColor also reuses it as a grey level.
        /// </summary>
        private const int PHOTO_GRADIENT_START = 0x66;
        /// <summary>
        /// The photo gradient ends at fully transparent black.
        /// </summary>
        private const int PHOTO_GRADIENT_END = 0x00;

        // Events
        public event EventHandler<IndexChangedEventArgs> OnIndexChanged;
        /// <summary>
        /// Raised on the UI thread with a screenshot of the current view when the renderer enters
        /// semantic zoom. If nobody subscribes, the zoom is cancelled instead.
        /// </summary>
        public event EventHandler<GoingToSemanticViewEventArgs> OnGoingToSemanticView;
        /// <summary>
        /// Relays caption edits from the caption control to the host.
        /// </summary>
        public event EventHandler<CaptionChangedEventArgs> OnCaptionChanged;
        /// <summary>
        /// Carries the uri of content that the renderer reports as removed.
        /// </summary>
        public event EventHandler<ContentRemovedEventArgs> OnContentRemoved;
        /// <summary>
        /// The payload is m_selectedIndex at the moment of the click. The sender is the play
        /// button, not this control.
        /// </summary>
        public event EventHandler<int> OnPlayButtonPressed;
        /// <summary>
        /// The payload is CurrentIndex as read from the renderer when the UI is hidden.
        /// </summary>
        public event EventHandler<int> OnHideUI;
        /// <summary>
        /// The payload is CurrentIndex as read from the renderer when the UI is shown.
        /// </summary>
        public event EventHandler<int> OnShowUI;
        /// <summary>
        /// Raised before renderer teardown with a copy of its state dictionary. The host can pass
        /// that dictionary back as savedState to SetContent.
        /// </summary>
        public event EventHandler<SaveStateEventArgs> OnSaveState;
        /// <summary>
        /// Raised from the caption's back button and from the Escape key.
        /// </summary>
        public event EventHandler<EventArgs> OnBackPressed;

        /// <summary>
        /// Created in the constructor before anything else uses it. Many public members of this
        /// control forward straight to it.
        /// </summary>
        internal AlbumAPI InternalViewSystem { get; set; }

        /// <summary>
        /// Becomes the control's Content in InitDrawingSurface. Assigning Panel moves the pointer
        /// and size handlers from the old panel to the new one.
        /// </summary>
        private SwapChainPanel m_panel;
        private SwapChainBackgroundPanel m_backgroundPanel;
        /// <summary>
        /// Set once by InitDrawingSurface. Pointer handlers forward nothing to the renderer until
        /// it is set, and Loaded resubscribes Rendering only when it is set.
        /// </summary>
        private bool m_drawingSurfaceInitialized;

        /// <summary>
        /// Frame request flag. It starts true so the first Rendering callback draws.
        /// RequestAdditionalFrame sets it again, and CompositionTarget_Rendering clears it before
        /// each Render.
        /// </summary>
        private bool m_requestNewFrame;
        /// <summary>
        /// Last orientation pushed to the renderer. It starts as Landscape.
        /// </summary>
        private DisplayOrientations m_currentOrientation;
        /// <summary>
        /// Window width cached by StoreOrientation. correctPointForRTL mirrors X against it, and
        /// the constructor passes it to the renderer as the pointer X limit.
        /// </summary>
        private double m_Width;
        private double m_Height;
        /// <summary>
        /// Null until SetContent. ListCountAsync reports 0 while it is null.
        /// </summary>
        private IMediaContentList m_contentList;
        /// <summary>
        /// Pointer press and move are forwarded only while this is true.
        /// </summary>
        private bool m_interactionEnabled;
        /// <summary>
        /// When set, the next pointer press turns interaction on. SetInteractionEnabled(true) and a
        /// panel resize both arm it instead of enabling interaction right away.
        /// </summary>
        private bool m_interactionEnabledPending;
        /// <summary>
        /// Token for the three-second timed hide of the UI. Each pointer event cancels the current
        /// one, and some events start a new one.
        /// </summary>
        private CancellationTokenSource m_cancelVideoFade;

        /// <summary>
        /// Null when the constructor got useCaption false, so code that uses it checks for null
        /// first.
        /// </summary>
        private CaptionUserControl m_captionView;
        private MouseOverlayUserControl m_mouseOverlayView;
        /// <summary>
        /// Created unconditionally, so unlike the caption it is used without null checks.
        /// </summary>
        private VideoUIUserControl m_videoUI;
        /// <summary>
        /// Only created when enableDebugUI is true.
        /// </summary>
        private DebugUserControl m_debugUI;

        /// <summary>
        /// AutoFlick is built lazily by the first SetContent call, and only if this flag is set and
        /// an ancestor Page is found.
        /// </summary>
        private bool m_enableAutoFlick;
        private bool m_startInFlickMode;
        private AutoFlick m_autoFlick;

        // Senken
        private List<UIElement> m_externalElementHitList = new List<UIElement>();
        /// <summary>
        /// Turns press and release pairs into confirmed single taps, which toggle the caption and
        /// video UI.
        /// </summary>
        private TapRecognizer m_tapRecognizer = new TapRecognizer();

        /// <summary>
        /// Opaque grey with each colour channel at 0x66.
        /// </summary>
        private Color DefaultCaptionColor { get { return Color.FromArgb(0xFF, PHOTO_GRADIENT_START, PHOTO_GRADIENT_START, PHOTO_GRADIENT_START); } }

        /// <summary>
        /// Index last reported by the renderer's OnIndexSelected. SetContent resets it to -1,
        /// meaning none yet. Play button logic reads this field rather than CurrentIndex.
        /// </summary>
        private int m_selectedIndex = -1;

        /// <summary>
        /// Indicates whether the user is in flick mode.
        /// </summary>
        private bool m_isInFlick;

        // If !m_showUI, the UI (caption and video controls) are invisible.
        private bool m_showUI;

        // Prevents flickering when the user is simply tapping the screen to show or hide the UI.
        private bool m_blockHideUI;
        /// <summary>
        /// Started by CaptionTextUpdated; its tick clears m_blockHideUI.
        /// </summary>
        private DispatcherTimer m_blockHideUITimer = new DispatcherTimer();

        // Prevents flicking when taking screenshot of prev content.
        bool m_blockOrientationChange;
        /// <summary>
        /// Runs once per SetContent. Its tick ends the orientation block and applies
        /// m_blockedOrientationToSet if a change arrived meanwhile.
        /// </summary>
        DispatcherTimer m_blockOrientationChangeTimer = new DispatcherTimer();
        DisplayOrientations m_blockedOrientationToSet;
        bool m_blockedOrientationPending;

        /// <summary>
        /// Initialize the AlbumStoreUserControl.
        /// </summary>
        /// <param name="useSemanticZoom">Use SemanticZoom or not. May not be used at the moment.</param>
        /// <param name="optimizeForLowMem">Optimize for low memory .. affects the sharing mode of the backbuffer. True means share. False means not preserved.</param>
        /// <param name="useCaption">Passing in false excludes the Caption from the scene.</param>
        /// <param name="flowDirection">The value indicating whether to flow content right to left, or left to right.</param>
        /// <param name="errorMessage">A custom message to be displayed when content could not be displayed. (Works for first and last content only)</param>
        /// <param name="enableDebugUI">Enables the debug UI.</param>
        public AlbumStoreUserControl(bool useSemanticZoom, bool optimizeForLowMem, bool useCaption, FlowDirection flowDirection, string errorMessage = "We can't display this content", bool enableDebugUI = false, bool enableAutoFlick = false, bool startInFlickMode = false)
        {
            // The first Rendering callback draws a frame even before the renderer has asked for
            // one.
            m_requestNewFrame = true;
            m_currentOrientation = DisplayOrientations.Landscape;
            m_interactionEnabled = true;

            InitializeComponent();
            m_errorMessage = errorMessage;
            FlowDirection = flowDirection;

            // The low-memory flag chooses the back buffer sharing mode; the last two flags are
            // fixed to false here.
            InternalViewSystem = new AlbumAPI(useSemanticZoom, optimizeForLowMem, false, false);

            // The caption starts collapsed; showUI fades it in later.
            if (useCaption)
            {
                m_captionView = new CaptionUserControl();
                m_captionView.OnCaptionChanged += CaptionTextUpdated;
                m_captionView.OnBackPressed += m_captionView_OnBackPressed;
                m_captionView.Visibility = Visibility.Collapsed;
                // Caption, video UI, mouse overlay and debug UI share RootLayout. Their order of
                // addition sets which one draws on top.
                RootLayout.Children.Add(m_captionView);
                RegisterOverlaidUIElement(m_captionView);
            }

            // The overlay's previous and next buttons raise the same touch-button flick events as
            // the renderer's own buttons. Its key commands go through HandleKeyCommand.
            m_mouseOverlayView = new MouseOverlayUserControl();
            m_mouseOverlayView.OnFlickToNext += FlickToNext;
            m_mouseOverlayView.OnFlickToPrevious += FlickToPrevious;
            m_mouseOverlayView.OnKeyCommand += KeyCommand;

        
            // This has to exist before the StoreOrientation call below, which sizes the mouse
            // overlay and the video UI and sets their orientation.
            m_videoUI = new VideoUIUserControl(InternalViewSystem);

            // Add all InternalSystem info to UI that would call InternalViewSystem
            StoreOrientation(m_currentOrientation);
            // m_Width and m_Height were just filled from the window bounds by StoreOrientation, so
            // the renderer's pointer limits match the window.
            InternalViewSystem.IsRightToLeft = isRightToLeft();
            InternalViewSystem.MaxPointerXPosition = (float)m_Width;
            InternalViewSystem.MaxPointerYPosition = (float)m_Height;

            m_videoUI.Visibility = Visibility.Collapsed;
            RootLayout.Children.Add(m_videoUI);


            // Added after the video UI, so the mouse overlay draws above it. The debug UI, if any,
            // goes on top of both.
            RootLayout.Children.Add(m_mouseOverlayView);

            if (enableDebugUI)
            {
                m_debugUI = new DebugUserControl(InternalViewSystem);
                RootLayout.Children.Add(m_debugUI);
            }

            m_enableAutoFlick = enableAutoFlick;
            m_startInFlickMode = startInFlickMode;

            // Initialize BackButton Styles.
            if (useCaption)
            {
                // Each missing optional style falls back to a related one: video to default, RTL
                // to default, RTL video to RTL. setBackButtonMode compares these by reference to
                // swap between them.
                BackButtonDefaultStyle = Application.Current.Resources["BackButtonStyle"] as Style;
                BackButtonVideoStyle = Application.Current.Resources.ContainsKey("BackButtonVideoStyle") ? Application.Current.Resources["BackButtonVideoStyle"] as Style : BackButtonDefaultStyle;
                BackButtonRTLStyle = Application.Current.Resources.ContainsKey("BackButtonRTLStyle") ? Application.Current.Resources["BackButtonRTLStyle"] as Style : BackButtonDefaultStyle;
                BackButtonRTLVideoStyle = Application.Current.Resources.ContainsKey("BackButtonRTLVideoStyle") ? Application.Current.Resources["BackButtonRTLVideoStyle"] as Style : BackButtonRTLStyle;

                // The initial back button style follows FlowDirection, which was set from the
                // flowDirection argument above.
                if (isRightToLeft())
                {
                    m_captionView.BackButtonStyle = BackButtonRTLStyle;
                }
                else
                {
                    m_captionView.BackButtonStyle = BackButtonDefaultStyle;
                }
            }

            RegisterOverlaidUIElement(m_videoUI);
            RegisterOverlaidUIElement(OverlayPlayButton);

            // The handler is static, so only the first control creates it. The Direct3D flush on
            // suspend and exit is therefore subscribed once per process, not once per control.
            if (m_appEventHandler == null)
            {
                m_appEventHandler = new AppEventHandler();
            }

            // These setters go straight to the renderer, so this call must follow its creation.
            initSemanticZoom();

            // Lifetime events: Loaded and Unloaded add and remove the window, app and frame
            // subscriptions.
            m_tapRecognizer.OnSingleTapConfirmed += m_tapRecognizer_OnSingleTapConfirmed;
            SizeChanged += AlbumStoreUserControl_SizeChanged;
            Loaded += AlbumStoreUserControl_Loaded;
            Unloaded += AlbumStoreUserControl_Unloaded;

            // One second; see m_blockHideUITime.
            m_blockHideUITimer.Interval = new TimeSpan(m_blockHideUITime);
            m_blockHideUITimer.Tick += BlockHideUITimer_Tick;

            // 1.5 seconds; see m_blockOrientationChangeTime.
            m_blockOrientationChangeTimer.Interval = new TimeSpan(m_blockOrientationChangeTime);
            m_blockOrientationChangeTimer.Tick += BlockOrientationChangeTimer_Tick;
        }

        private void AlbumStoreUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Window activation pauses and resumes video, and suspension trims the renderer.
            CoreWindow.GetForCurrentThread().Activated += CoreWindow_Activated;
            CoreApplication.Suspending += CoreApplication_Suspending;
            // Removing before adding keeps a repeated Loaded from subscribing twice. Before the
            // surface exists, InitDrawingSurface adds the subscription itself.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            if (m_drawingSurfaceInitialized)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        // Window, app and frame events hold the control: dropped while it is off the page, so a discarded control is collected and its renderer stopped.
        private void AlbumStoreUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CoreWindow.GetForCurrentThread().Activated -= CoreWindow_Activated;
            CoreApplication.Suspending -= CoreApplication_Suspending;
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        private void BlockHideUITimer_Tick(object sender, object e)
        {
            // Ends the one-second window opened by CaptionTextUpdated, so hideUI works again.
            m_blockHideUITimer.Stop();
            m_blockHideUI = false;
        }

        private void CoreWindow_Activated(CoreWindow sender, WindowActivatedEventArgs args)
        {
            // Losing activation pauses a playing video. Regaining it resumes only a paused video
            // that may play and has autoplay on.
            if (args.WindowActivationState == CoreWindowActivationState.Deactivated
                && InternalViewSystem.VideoIsPlaying)
            {
                InternalViewSystem.PauseVideo();
            }
            else if (args.WindowActivationState != CoreWindowActivationState.Deactivated
                && InternalViewSystem.VideoAutoPlay 
                && InternalViewSystem.VideoCanPlay 
                && InternalViewSystem.VideoIsPaused)
            {
                InternalViewSystem.PlayVideo();
            }
        }

        private void BlockOrientationChangeTimer_Tick(object sender, object e)
        {
            // One-shot: the timer is stopped so the block lasts exactly one interval per
            // SetContent.
            m_blockOrientationChangeTimer.Stop();
            m_blockOrientationChange = false;

            // Only the last orientation requested during the block is applied, because
            // StoreOrientation overwrote any earlier one.
            if (m_blockedOrientationPending)
            {
                StoreOrientation(m_blockedOrientationToSet);
                m_blockedOrientationPending = false;
            }
        }

        ~AlbumStoreUserControl()
        {
            // The finalizer stops the renderer if the control is collected while the renderer is
            // still running.
            if (InternalViewSystem != null)
            {
                InternalViewSystem.StopRenderer();
            }
        }

        /// <summary>
        /// RenderTargetBitmap can only render elements in the visual tree, so the TextBlock is
        /// added briefly, shifted 100000 px sideways so it never shows, and removed after
        /// RenderAsync finishes.
        /// </summary>
        private async Task<RenderTargetBitmap> CreateErrorTextImage(string errorMessage)
        {
            var tb = new TextBlock() { Text = errorMessage, FontSize = 35, Foreground = new SolidColorBrush(Windows.UI.Colors.White), VerticalAlignment = Windows.UI.Xaml.VerticalAlignment.Center, HorizontalAlignment = Windows.UI.Xaml.HorizontalAlignment.Center }; // Explicitly use windows VerticalAlignment
            tb.RenderTransform = new TranslateTransform();
            ((TranslateTransform)tb.RenderTransform).X = 100000;
            RootLayout.Children.Add(tb);

            var renderer = new RenderTargetBitmap();
            await renderer.RenderAsync(tb);
            RootLayout.Children.Remove(tb);

            return renderer;
        }

        /// <summary>
        /// Consumed once by UpdateErrorTextImage, which sets it to null. The error image is
        /// therefore produced only on the first SetContent.
        /// </summary>
        private string m_errorMessage;

        private void AlbumStoreUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A resize reapplies the current orientation, which refreshes the cached window bounds
            // and the overlay sizes.
            StoreOrientation(m_currentOrientation);
        }

        /// <summary>
        /// Sets semantic zoom properties to their default values.
        /// </summary>
        private void initSemanticZoom()
        {
            // Defaults: full initial radius 1, shrinking to 0.3 around the view centre (0.5, 0.5),
            // at speed multiplier 1.7.
            SetSemanticZoomInitialRadius(1);
            SetSemanticZoomSpeedMultiplier(1.7f);
            SetSemanticZoomCenter(0.5f, 0.5f);
            SetSemanticZoomFinalRadius(0.3f);
        }

        /// <summary>
        /// Registers a UIElement that is overlaid on the control.
        /// </summary>
        /// <param name="element"></param>
        public void RegisterOverlaidUIElement(UIElement element)
        {
            // Elements are appended without a duplicate check.
            m_externalElementHitList.Add(element);
        }

        public void SetSemanticZoomInitialRadius(float radius)
        {
            InternalViewSystem.SetSemanticZoomInitialRadius(radius);
        }

        public void SetSemanticZoomSpeedMultiplier(float speedMultiplier)
        {
            InternalViewSystem.SetSemanticZoomSpeedMultiplyer(speedMultiplier);
        }

        public void SetSemanticZoomCenter(float xCenter, float yCenter)
        {
            InternalViewSystem.SetSemanticZoomCenter(xCenter, yCenter);
        }

        public void SetSemanticZoomFinalRadius(float radius)
        {
            InternalViewSystem.SetSemanticZoomFinalRadius(radius);
        }

        /// <summary>
        /// Disabling takes effect immediately. Enabling only arms the pending flag, so interaction
        /// resumes on the next pointer press. Example: right after construction (enabled true,
        /// pending false), SetInteractionEnabled(true) still enters the branch, because pending
        /// differs from the argument. It leaves enabled false and pending true until someone
        /// touches the screen.
        /// </summary>
        public void SetInteractionEnabled(bool enabled)
        {
            if (enabled != m_interactionEnabled || enabled != m_interactionEnabledPending)
            {
                if (enabled == false)
                {
                    m_interactionEnabled = false;
                    m_interactionEnabledPending = false;
                }
                else
                {
                    m_interactionEnabled = false;
                    m_interactionEnabledPending = true;
                }
            }
        }

        private void CaptionTextUpdated(object sender, CaptionChangedEventArgs e)
        {
            // Host handlers run first. Then the hide-block window opens, so a tap right after
            // editing does not hide the caption.
            OnCaptionChanged?.Invoke(this, e);

            m_blockHideUI = true;
            m_blockHideUITimer.Start();
        }

        private bool CaptionIsEditing()
        {
            // Without a caption control, nothing counts as editing.
            return m_captionView != null && m_captionView.IsEditing;
        }

        private void FlickToNext(object sender, RoutedEventArgs e)
        {
            // Mouse overlay arrows map to the same events as the renderer's touch buttons, so they
            // flick the same way.
            InternalViewSystem.OnControlEvent(ControlEventType.TouchButtonFlickNext);
        }

        private void FlickToPrevious(object sender, RoutedEventArgs e)
        {
            InternalViewSystem.OnControlEvent(ControlEventType.TouchButtonFlickPrevious);
        }

        private void m_captionView_OnBackPressed(object sender, EventArgs e)
        {
            // Forwards the caption's back button as this control's back event, with this control
            // as the sender.
            OnBackPressed?.Invoke(this, e);
        }

        private async void m_tapRecognizer_OnSingleTapConfirmed(object sender, EventArgs e)
        {
            // Toggle driven by the logical m_showUI flag, not by the actual visibility of the
            // caption or video UI.
            if (m_showUI)
            {
                hideUI();
            }
            else
            {
                await showUI();
            }
        }

        private void verifyVideoUiVisibility()
        {
            // Called when video playback begins. It brings the video controls back only if the UI
            // is logically shown while the video UI is collapsed.
            if (m_showUI && m_videoUI.Visibility == Visibility.Collapsed)
            {
                m_videoUI.FadeIn();
            }
        }

        private async Task showUI()
        {
            // The caption text is refreshed before the caption fades in, so it never shows the
            // previous item's text.
            if (m_captionView != null)
            {
                // Caption first because it is the only awaited UI element
                await UpdateCaption();
                m_captionView.FadeIn();
            }

            m_videoUI.FadeIn();

            SendShowUI(); // Alert client to show UI

            await UpdateOverlayPlayButtonVisibility();
            // Set only after all awaits finish. A tap that arrives while showUI is still running
            // sees the UI as hidden.
            m_showUI = true;
        }

        private void hideUI(bool slide = false)
        {
            // During the hide-block window the call is dropped entirely, and m_showUI stays
            // unchanged.
            if (m_blockHideUI)
            {
                return;
            }

            if (m_captionView != null)
            {
                // slide picks the caption's slide-out animation instead of the fade.
                if (slide)
                {
                    m_captionView.SlideOut();
                }
                else
                {
                    m_captionView.FadeOut();
                }
            }

            m_videoUI.FadeOut();

            SendHideUI(); // Alert client to hide UI
            m_showUI = false;
        }

        private void InternalViewSystem_OnImageInteractionStarted(object eventSender)
        {
            // The renderer raises this callback; the hide is posted to the UI thread at high
            // priority.
            Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
            {
                hideUI();
            });
        }

        private void InternalViewSystem_OnBeforeTearDown(object pSender, object State)
        {
            // A null state raises no event.
            if (State != null)
            {
                var indict = State as RouteInterface;
                // Copies the renderer's dictionary into a new Route, so the event handlers get
                // their own dictionary.
                var route = new Route();
                foreach (var item in indict)
                {
                    route.Add(item.Key, item.Value);
                }

                OnSaveState?.Invoke(this, new SaveStateEventArgs(route));
            }
        }

        private void InternalViewSystem_OnContentRemoved(object pSender, string uri)
        {
            OnContentRemoved?.Invoke(this, new ContentRemovedEventArgs(uri));
        }

        private async void InternalViewSystem_OnFlickStarted(object sender)
        {
            // Fetches the current item before posting the hide.
            await m_contentList.GetAtAsync(CurrentIndex);

            Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
            {
                // Stays set until OnIndexSelected clears it. While it is set, leaving semantic
                // zoom does not bring the video UI back.
                m_isInFlick = true;

                hideUI();
                await HideOverlayPlayButton();
            });
        }

        private void InternalViewSystem_OnGoingToSemanticView(object sender, IBuffer screenshotBGRAData, int width, int height)
        {
            // Subscribers are checked before dispatching and again on the UI thread, because a
            // handler may be removed in between. In either case without a subscriber, the zoom is
            // cancelled so the renderer does not wait.
            if (OnGoingToSemanticView != null)
            {
                Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
                {
                    // Playing video is paused before the screenshot is handed out.
                    InternalViewSystem.PauseVideo();

                    // Convert IBuffer to Image
                    Image screenshot = null;

                    // A missing buffer or a zero width or height yields a null screenshot, but the
                    // event is still raised.
                    if (screenshotBGRAData != null && width > 0 && height > 0)
                    {
                        screenshot = new Image();
                        WriteableBitmap source = new WriteableBitmap(width, height);
                        // The renderer's BGRA bytes are copied straight into the bitmap's pixel
                        // buffer, which uses the same BGRA layout.
                        screenshotBGRAData.CopyTo(source.PixelBuffer);
                        screenshot.Source = source;
                    }

                    // Notify suscribers
                    if (OnGoingToSemanticView != null)
                    {
                        OnGoingToSemanticView(this, new GoingToSemanticViewEventArgs(screenshot));
                    }
                    else
                    {
                        InternalViewSystem.CancelSemanticZoom();
                    }
                });
            }
            else
            {
                InternalViewSystem.CancelSemanticZoom();
            }
        }

        public void CancelSemanticZoom()
        {
            InternalViewSystem.CancelSemanticZoom();
        }

        private void InternalViewSystem_OnMediaEvent(object sender, MediaEventType eventCode)
        {
            // Only the start of video playback is handled; every other media event is ignored.
            switch (eventCode)
            {
                case MediaEventType.VideoBeginsPlayback:
                    {
                        Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                            () =>
                            {
                                verifyVideoUiVisibility();
                            }
                        );
                    }
                    break;
                default:
                    break;
            }
        }

        private async void InternalViewSystem_OnIndexSelected(object sender, int index)
        {
            // Caption refresh and volume fade-up run only when the index actually changes. Play
            // button visibility is re-evaluated on every call. Example: if index 3 is reported
            // twice, the second call only updates the play button.
            if (index != m_selectedIndex)
            {
                await updateCaptionWithIndex(index);

                // Fade volume up, in case it was faded down during transition.
                m_videoUI.FadeUpVolume();
            }

            m_selectedIndex = index;

            Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
            {
                // Selection marks the end of a flick; see InternalViewSystem_OnFlickStarted.
                m_isInFlick = false;
                await UpdateOverlayPlayButtonVisibility();
            });
        }        

        /// <summary>
        /// Updates the caption with the information of the items at the provided index.
        /// </summary>
        /// <param name="index">Index of item.</param>
        private async Task updateCaptionWithIndex(int index)
        {
            // Negative indices and indices at or past the count are ignored without any error.
            if (index >= 0)
            {
                var size = await m_contentList.CountAsync();

                if (index < size)
                {
                    var item = await m_contentList.GetAtAsync(index);
                    if (item != null)
                    {
                        Color gradient1, gradient2;
                        CorrectCaptionColor(item, out gradient1, out gradient2);
                        // Location is always passed as an empty string. The colours depend on
                        // whether the item is a playable video; see CorrectCaptionColor.
                        SetCaption(item.CaptionText, item.CaptureTime, "", item.CaptionEditingAllowed, gradient1, gradient2);
                    }
                }
            }
        }

        private Color getDominantColor(AlbumUserControlInterface.IMediaContentItem item)
        {
            var c = item.DominantColor.RGB;
            // The item's own alpha is dropped; the result is always opaque.
            return Color.FromArgb(255, c.R, c.G, c.B);
        }

        private void SendHideUI()
        {
            // Reads CurrentIndex from the renderer at the moment the event is raised.
            OnHideUI?.Invoke(this, CurrentIndex);
        }

        private void SendShowUI()
        {
            OnShowUI?.Invoke(this, CurrentIndex);
        }

        public SwapChainPanel Panel
        {
            get
            {
                return m_panel;
            }

            set
            {
                // Handlers move from the old panel to the new one, so only the current panel feeds
                // input.
                if (m_panel != null)
                {
                    m_panel.PointerPressed -= AlbumStoreUserControl_PointerPressed;
                    m_panel.PointerMoved -= AlbumStoreUserControl_PointerMoved;
                    m_panel.PointerReleased -= AlbumStoreUserControl_PointerReleased;
                    m_panel.PointerCanceled -= AlbumStoreUserControl_PointerReleased;
                    m_panel.PointerCaptureLost -= AlbumStoreUserControl_PointerReleased;
                    m_panel.PointerExited -= AlbumStoreUserControl_PointerReleased;

                    m_panel.SizeChanged -= m_panel_SizeChanged;
                }

                m_panel = value;

                if (m_panel != null)
                {
                    m_panel.PointerPressed += AlbumStoreUserControl_PointerPressed;
                    m_panel.PointerMoved += AlbumStoreUserControl_PointerMoved;
                    m_panel.PointerReleased += AlbumStoreUserControl_PointerReleased;
                    // Cancel, capture loss and pointer exit all go to the release handler, so the
                    // renderer and the tap recognizer always see a gesture end.
                    m_panel.PointerCanceled += AlbumStoreUserControl_PointerReleased;
                    m_panel.PointerCaptureLost += AlbumStoreUserControl_PointerReleased;
                    m_panel.PointerExited += AlbumStoreUserControl_PointerReleased;

                    m_panel.SizeChanged += m_panel_SizeChanged;
                }
            }
        }

        private void m_panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a panel resize, interaction waits for the next press, the same way as
            // SetInteractionEnabled(true).
            m_interactionEnabled = false;
            m_interactionEnabledPending = true;
        }

        public SwapChainBackgroundPanel BackgroundPanel
        {
            get
            {
                return m_backgroundPanel;
            }

            set
            {
                // Same pointer handler swap as Panel, but without a size handler.
                if (m_backgroundPanel != null)
                {
                    m_backgroundPanel.PointerPressed -= AlbumStoreUserControl_PointerPressed;
                    m_backgroundPanel.PointerMoved -= AlbumStoreUserControl_PointerMoved;
                    m_backgroundPanel.PointerReleased -= AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerCanceled -= AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerCaptureLost -= AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerExited -= AlbumStoreUserControl_PointerReleased;
                }

                m_backgroundPanel = value;

                if (m_backgroundPanel != null)
                {
                    m_backgroundPanel.PointerPressed += AlbumStoreUserControl_PointerPressed;
                    m_backgroundPanel.PointerMoved += AlbumStoreUserControl_PointerMoved;
                    m_backgroundPanel.PointerReleased += AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerCanceled += AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerCaptureLost += AlbumStoreUserControl_PointerReleased;
                    m_backgroundPanel.PointerExited += AlbumStoreUserControl_PointerReleased;
                }
            }
        }

        /// <summary>
        /// Gets the index of the most recently selected item. Setting this property prepares the content item at that index for presentation.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                // The current index lives in the renderer; this control keeps no copy of it apart
                // from m_selectedIndex.
                return InternalViewSystem.CurrentIndex;
            }
            set
            {
                InternalViewSystem.CurrentIndex = value;
            }
        }

        /// <summary>
        /// Asynchronously get the count of media content items in the content list.
        /// </summary>
        /// <returns>
        /// A task containing the count, or 0 when no content list is set.
        /// </returns>
        public async Task<int> ListCountAsync()
        {
            if (m_contentList != null)
            {
                return await m_contentList.CountAsync();
            }

            return 0;
        }

        public CultureInfo Locale
        {
            get
            {
                // Without a caption control, the getter returns null and the setter does nothing.
                if (m_captionView == null)
                {
                    return null;
                }

                return m_captionView.Locale;
            }
            set
            {
                if (m_captionView != null)
                {
                    m_captionView.Locale = value;
                }
            }
        }

        public string AddCaptionLabel
        {
            get
            {
                // Without a caption control, the getter returns null and the setter does nothing.
                if (m_captionView != null)
                {
                    return m_captionView.AddCaptionLabel;
                }

                return null;
            }
            set
            {
                if (m_captionView != null)
                {
                    m_captionView.AddCaptionLabel = value;
                }
            }
        }

        /// <summary>
        /// Set to assign an alternative back button style for Capture mode.
        /// </summary>
        public Style BackButtonDefaultStyle { get; set; }

        /// <summary>
        /// Set to assign an alternative back button style for Capture mode.
        /// </summary>
        public Style BackButtonVideoStyle { get; set; }

        /// <summary>
        /// Set to assign an alternative back button style for Capture mode.
        /// </summary>
        public Style BackButtonRTLStyle { get; set; }

        /// <summary>
        /// Set to assign an alternative back button style for Capture mode.
        /// </summary>
        public Style BackButtonRTLVideoStyle { get; set; }

        public IRegionOfInterest CurrentViewport
        {
            get
            {
                // Read from the renderer on each access.
                return InternalViewSystem.GetCurrentViewport();
            }
        }

        public async Task SetContent(IMediaContentList contentList, int startIndex, bool rightToLeft = false, object savedState = null)
        {
            if (contentList == null)
            {
                throw new ArgumentNullException("contentList");
            }

            var size = await contentList.CountAsync();
            // Start index 0 is accepted even for an empty list; any other index must be below the
            // count. Example: with count 0, start 0 passes; with count 5, start 5 throws.
            if (startIndex < 0 || (startIndex > 0 && startIndex >= size))
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }

            // Mark as invalid
            m_selectedIndex = -1;

            // The list and index are stored before the surface is set up and before the renderer
            // gets the list.
            m_contentList = contentList;
            CurrentIndex = startIndex;
            // The drawing surface is set up only on the first call; later calls reuse it.
            InitDrawingSurface();

            // The error image is handed to the renderer before it starts.
            await UpdateErrorTextImage();

            // Pushed explicitly, because StoreOrientation only calls the renderer when the
            // orientation changes.
            InternalViewSystem.SetOrientation(m_currentOrientation.AlbumStoreCompOrientation());

            // For the next 1.5 seconds, orientation requests are queued rather than applied.
            m_blockOrientationChange = true;
            m_blockOrientationChangeTimer.Start();

            if (m_debugUI != null)
            {
                m_debugUI.UpdateIndexUriAndCount(startIndex, "", size);
            }

            // A savedState that is not a string dictionary reaches the renderer as null.
            InternalViewSystem.SetContent(m_contentList, startIndex, rightToLeft, savedState as RouteInterface);
            InternalViewSystem.StartRenderer();

            // Sets the previous and next mouse buttons for the start index.
            await UpdateMousePrevNextButtonState();

            if (m_enableAutoFlick && m_autoFlick == null)
            {
                DependencyObject parent = Parent;
                // Walks up the logical Parent chain to the nearest Page. The walk stops at the
                // first ancestor that is not a FrameworkElement.
                while (parent != null && !(parent is Page))
                {
                    if (parent is FrameworkElement)
                    {
                        parent = (parent as FrameworkElement).Parent;
                    }
                    else 
                    {
                        parent = null; 
                    }                    
                }
                if (parent != null)
                {
                    // The Page's BottomAppBar becomes null here if it is not a CommandBar.
                    m_autoFlick = new AutoFlick(this, (parent as Page).BottomAppBar as CommandBar, m_startInFlickMode);
                }
            }
        }

        /// <summary>
        /// Prepares the drawing surface once: the panel holding the control's XAML (so input on the overlays reaches it), and the renderer's events and the frame loop hooked.
        /// </summary>
        private void InitDrawingSurface()
        {
            // The guard makes the renderer subscriptions below happen only once per control,
            // however often SetContent is called.
            if (m_drawingSurfaceInitialized)
            {
                return;
            }

            Panel = new SwapChainPanel { Background = new SolidColorBrush(Colors.Transparent) };
            Content = Panel;
            Panel.Children.Add(RootLayout);

            InternalViewSystem.OnImageInteractionStarted += InternalViewSystem_OnImageInteractionStarted;
            InternalViewSystem.OnBeforeTearDown += InternalViewSystem_OnBeforeTearDown;
            InternalViewSystem.OnContentRemoved += InternalViewSystem_OnContentRemoved;
            InternalViewSystem.OnFlickStarted += InternalViewSystem_OnFlickStarted;
            InternalViewSystem.OnGoingToSemanticView += InternalViewSystem_OnGoingToSemanticView;
            InternalViewSystem.OnMediaEvent += InternalViewSystem_OnMediaEvent;
            InternalViewSystem.OnIndexSelected += InternalViewSystem_OnIndexSelected;
            InternalViewSystem.OnSemanticZoomStateChanged += InternalViewSystem_OnSemanticZoomStateChanged;
            InternalViewSystem.OnIndexChanged += ViewSystem_OnIndexChanged;
            InternalViewSystem.RequestAdditionalFrame += InternalViewSystem_RequestAdditionalFrame;
            // The first subscription to the frame loop; after this, Loaded handles
            // re-subscription.
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            m_videoUI.Init();
            if (m_debugUI != null)
            {
                m_debugUI.Init();
            }

            m_drawingSurfaceInitialized = true;
        }

        public void DebugFillTextureCache()
        {
            InternalViewSystem.DebugFillTextureCache();
        }

        public async Task RemoveContentItemAt(int index)
        {
            // The index is checked against the current count before the renderer is asked to
            // remove it.
            var size = await ListCountAsync();
            if (index < 0 || index >= size)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            InternalViewSystem.RemoveContentItemAt(index);
            // Removal hides the caption and video UI, unless the hide-block window is open.
            hideUI();
        }

        public void SetOrientation(DisplayOrientations displayOrientation)
        {
            StoreOrientation(displayOrientation);
        }

        private void InternalViewSystem_OnSemanticZoomStateChanged(object sender, bool active)
        {
            // Runs on the UI thread. Entering semantic zoom hides the UI. Leaving it restores the
            // video UI and play button, except during a flick.
            Dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
            {
                if (active)
                {
                    hideUI();
                }
                else
                {
                    if (!m_isInFlick)
                    {
                        m_videoUI.FadeIn();
                        await UpdateOverlayPlayButtonVisibility();
                    }
                }
            });
        }

        private async Task TimedVideoUIFadeOut(CancellationToken token)
        {
            // Fixed three-second delay before the checks below.
            await Task.Delay(3000);

            // Hides only if no newer pointer event cancelled the token, a video is playing, the
            // caption is not being edited, and the item is not a cinemagraph.
            if (!token.IsCancellationRequested
                && m_videoUI.IsPlaying
                && !CaptionIsEditing()
                && !m_videoUI.CurrentIsCinemagraph)
            {
                hideUI();
            }
        }

        private async void ViewSystem_OnIndexChanged(object pSender, int index, string uri)
        {
            // The delegate is copied first, so a handler removed in between cannot leave a null to
            // invoke.
            EventHandler<IndexChangedEventArgs> indexEvent = OnIndexChanged;
            if (indexEvent != null)
            {
                indexEvent.Invoke(this, new IndexChangedEventArgs(index, uri));
            }

            // Do an async run, updating ui elements waiting on async content do not have to block the index update
            Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
            {
                UpdateMousePrevNextButtonState();
            });

            // Update debug control, if available
            if (m_debugUI != null)
            {
                // Count is fetched only to feed the debug view.
                int size = await m_contentList.CountAsync(); // Extra (async) call for debugging only
                m_debugUI.UpdateIndexUriAndCount(index, uri, size);
            }
        }

        private async Task UpdateErrorTextImage()
        {
            if (m_errorMessage != null)
            {
                // The message is cleared before the await, so overlapping calls render it only
                // once.
                string errorMessage = m_errorMessage;
                m_errorMessage = null;
                RenderTargetBitmap img = await CreateErrorTextImage(errorMessage);
                IBuffer data = await img.GetPixelsAsync();
                // The renderer gets the raw pixels plus the bitmap size, which depends on the text
                // and font.
                InternalViewSystem.SetErrorMessageImageData(data, img.PixelWidth, img.PixelHeight);
            }
        }

        public async Task UpdateCaption()
        {
            // Uses the renderer's current index, not m_selectedIndex.
            int modelPosition = InternalViewSystem.CurrentIndex;
            await updateCaptionWithIndex(modelPosition);
        }

        public bool HasCurrentViewFailed()
        {
            return InternalViewSystem.HasCurrentViewFailed();
        }

        private void SetCaption(string text, DateTimeOffset captureDate, string location, bool enableEditing, Color color1, Color color2)
        {
            if (m_captionView != null)
            {
                // Caption fields are applied later on the UI thread, at normal priority.
                Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    // A null text resets the caption instead of assigning null.
                    if (text != null)
                    {
                        m_captionView.CaptionText = text;
                    }
                    else
                    {
                        m_captionView.ResetText();
                    }
                    m_captionView.CaptureDate = captureDate.DateTime;
                    m_captionView.CaptureLocation = location;
                    // color1 serves as both the caption colour and the gradient's start colour.
                    m_captionView.CaptionColor = color1;
                    m_captionView.SetBackgroundGradient(color1, color2);
                    m_captionView.CaptionEditingEnabled = enableEditing;
                });
            }
        }

        /// <summary>
        /// Determines if a content item is a video.
        /// </summary>
        /// <param name="item">Media to test.</param>
        /// <returns>True if media is a video.</returns>
        private bool isPlayableVideo(AlbumUserControlInterface.IMediaContentItem item)
        {
            if (item != null)
            {
                AlbumUserControlInterface.IMediaContentSource source = item.GetSource();
                if (source != null && !String.IsNullOrEmpty(source.MimeType))
                {
                    // Only the MIME type's prefix is checked. The comparison is case-sensitive, so
                    // an uppercase type does not match.
                    return source.MimeType.StartsWith(@"video/");
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the visibility of the overlaid play button.
        /// </summary>
        private async Task UpdateOverlayPlayButtonVisibility()
        {
            // Snapshot taken before the await, so a selection that changes meanwhile does not mix
            // indices.
            int currentIndex = m_selectedIndex;

            // Make sure the m_contentList index is valid.
            var contentListSize = await ListCountAsync();

            // Any case other than a valid index whose item shows a play button falls through to an
            // instant hide below.
            if (contentListSize > 0 &&
                currentIndex >= 0 && currentIndex < contentListSize)
            {
                // Check if the current item is a video and show the overlay Play button if it is.
                var item = await m_contentList.GetAtAsync(currentIndex);
                if (item != null && item.ShowPlayButton)
                {
                    // Make sure the FadeOut Animation is stopped.  The user may have tried to FlickNext off of a video (started fading out Play button),
                    // then before the animation is complete, the user may have FlickPrevious back to video content.
                    FadeOutStoryboard.Stop();

                    // The fade-in starts only if the button is not already visible, so repeated
                    // calls do not restart it.
                    if (OverlayPlayButton.Visibility != Windows.UI.Xaml.Visibility.Visible)
                    {
                        OverlayPlayButton.Visibility = Windows.UI.Xaml.Visibility.Visible;
                        OverlayPlayButton.IsEnabled = true;
                        FadeInStoryboard.Begin();
                    }
                    return;
                }
            }
            
            // Didn't find a playable video at the current index, make sure the OverlayPlayButton is hidden.
            await HideOverlayPlayButton(false);
        }

        /// <summary>
        /// Hides the OverlayPlayButton.
        /// </summary>
        private async Task HideOverlayPlayButton(bool animate = true)
        {
            // Disable the OverlayPlayButton
            OverlayPlayButton.IsEnabled = false;
            // The button is disabled at once, before any await, so it cannot be clicked while
            // hiding.
            FadeInStoryboard.Stop();

            int count = await ListCountAsync();

            // Fade out only when animation is wanted, the selected index is valid, and the item
            // shows a play button. Otherwise the button collapses immediately.
            if (animate &&
                count > 0 &&
                m_selectedIndex < count && m_selectedIndex > -1)
            {
                // Hide the OverlayPlayButton with a Fade Out
                var item = await m_contentList.GetAtAsync(m_selectedIndex);
                if (item.ShowPlayButton)
                {
                    // A fade-out already running is left as it is, not restarted.
                    if (FadeOutStoryboard.GetCurrentState() != ClockState.Active)
                    {
                        FadeOutStoryboard.Begin();
                    }
                    return;
                }
            } 

            // Hide the OverlayPlayButton
            OverlayPlayButton.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private void KeyCommand(object sender, KeyCommandEventArgs e)
        {
            // The handled result is ignored for keys coming from the overlay.
            HandleKeyCommand(sender, e);
        }

        public void OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // The key is marked handled only when HandleKeyCommand recognised it, so other keys
            // keep routing.
            if (HandleKeyCommand(sender, new KeyCommandEventArgs(e.Key)))
            {
                e.Handled = true;
            }
        }

        public bool HandleKeyCommand(object sender, KeyCommandEventArgs e)
        {
            // Returns true if event is filtered
            bool hasReacted = true;

            switch (e.Key)
            {
                // Navigation
                case VirtualKey.Left:
                    // Arrow keys send the same directional events whatever the FlowDirection.
                    InternalViewSystem.OnControlEvent(ControlEventType.KeyFlickPrevious);
                    break;
                case VirtualKey.Right:
                    InternalViewSystem.OnControlEvent(ControlEventType.KeyFlickNext);
                    break;
                case VirtualKey.Up:
                    InternalViewSystem.OnControlEvent(ControlEventType.KeyZoomIn);
                    break;
                case VirtualKey.Down:
                    InternalViewSystem.OnControlEvent(ControlEventType.KeyZoomOut);
                    break;
                case VirtualKey.Escape:
                    // Escape raises the back event; nothing else happens here.
                    OnBackPressed?.Invoke(this, new EventArgs());
                    break;

                // The numpad and main-keyboard plus keys both widen the compass field of view.
                case VirtualKey.Add:
                case (VirtualKey)187: // OEM plus
                    InternalViewSystem.OnControlEvent(ControlEventType.CompassIncreaseFov);
                    break;
                case VirtualKey.Subtract:
                case (VirtualKey)189: // OEM minus
                    InternalViewSystem.OnControlEvent(ControlEventType.CompassDecreaseFov);
                    break;
                // Separator and comma are listed, but they fall into default and are not handled.
                case VirtualKey.Separator:
                case (VirtualKey)188: // OEM comma
                default:
                    hasReacted = false;
                    break;
            }

            return hasReacted;
        }

        private void AlbumStoreUserControl_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // A press is the only place where a pending enable becomes active.
            if (m_interactionEnabledPending)
            {
                m_interactionEnabledPending = false;
                m_interactionEnabled = true;
            }
            if (!m_interactionEnabled)
            {
                return;
            }

            // Any press cancels a pending timed hide.
            if (m_cancelVideoFade != null)
            {
                if (m_cancelVideoFade.Token.CanBeCanceled)
                {
                    m_cancelVideoFade.Cancel();
                }
            }

            // Mouse and pen input first show the mouse overlay, then continue only while the left
            // button is pressed.
            if (e.Pointer.PointerDeviceType != PointerDeviceType.Touch)
            {
                m_mouseOverlayView.FadeIn();

                if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                {
                    return;
                }
            }

            if (m_drawingSurfaceInitialized == true)
            {
                // Note. We used to offered fail-safe architecture here. This event input was hooked to all hosting UI elements (so double input)
                // and the internal view system provided flip detection. This has been removed, but the architecture still allows it, as internally handled inputs are
                // now not signalled twice ... so both the m_panel.PointerReleased and the m_backgroundPanel.PointerReleased never
                // trigger an x2 in the IndexSelected of the InternalViewSystem every second time.
                // Less code is possible.

                if (m_captionView == null || !m_captionView.IsControlHit(correctPointForRTL(e.GetCurrentPoint(this).Position)))
                {
                    if (!m_videoUI.IsControlHit(e.GetCurrentPoint(this).Position))
                    {
                        var point = e.GetCurrentPoint(this);

                        // PointerPoint timestamps are in microseconds; dividing by 1000 gives
                        // milliseconds for both the renderer and the tap recognizer.
                        InternalViewSystem.OnPointerPressedManaged(point.Timestamp / 1000, (float)point.Position.X, (float)point.Position.Y, (int)point.PointerId); // send finger position and id
                        m_tapRecognizer.OnPress(point.Position.X, point.Position.Y, (int)point.PointerId, (int)(point.Timestamp / 1000));
                    }
                }
            }
        }

        private void AlbumStoreUserControl_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // Moves do not consume the pending flag; only a press does.
            if (!m_interactionEnabled)
            {
                return;
            }

            if (m_cancelVideoFade != null)
            {
                if (m_cancelVideoFade.Token.CanBeCanceled)
                {
                    m_cancelVideoFade.Cancel();
                }
            }

            var intermediatePoints = e.GetIntermediatePoints(null);
            // With no intermediate point in contact (hover, or empty), a new three-second hide
            // timer starts.
            if (intermediatePoints.All(p => p.IsInContact == false))
            {
                m_cancelVideoFade = new CancellationTokenSource();
                TimedVideoUIFadeOut(m_cancelVideoFade.Token);
            }

            if (e.Pointer.PointerDeviceType != PointerDeviceType.Touch)
            {
                m_mouseOverlayView.FadeIn();
                if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                {
                    return;
                }
            }

            if (m_drawingSurfaceInitialized == true)
            {
                if (m_captionView == null || !m_captionView.IsControlHit(correctPointForRTL(e.GetCurrentPoint(this).Position)))
                {
                    if (!m_videoUI.IsControlHit(e.GetCurrentPoint(this).Position))
                    {
                        // While the caption is being edited, moves are not passed to the renderer.
                        if (m_captionView == null || !m_captionView.IsEditing)
                        {
                            var point = e.GetCurrentPoint(this);

                            InternalViewSystem.OnPointerMovedManaged(point.Timestamp / 1000, (float)point.Position.X, (float)point.Position.Y, (int)point.PointerId);
                        }
                    }
                }
            }
        }

        private void AlbumStoreUserControl_PointerReleased(object sender, PointerRoutedEventArgs e)
        {   
            // Unlike press and move, release ignores the interaction flag and the hit tests. The
            // renderer and tap recognizer always get the end of a gesture they may have seen
            // start.
            if (e.Pointer.PointerDeviceType != PointerDeviceType.Touch)
            {
                m_mouseOverlayView.FadeIn();
            }

            if (m_cancelVideoFade != null)
            {
                if (m_cancelVideoFade.Token.CanBeCanceled)
                {
                    m_cancelVideoFade.Cancel();
                }
            }

            var intermediatePoints = e.GetIntermediatePoints(null);
            // The hide timer restarts only when the event carries exactly one intermediate point.
            if (intermediatePoints.Count == 1)
            {
                m_cancelVideoFade = new CancellationTokenSource();
                TimedVideoUIFadeOut(m_cancelVideoFade.Token);
            }

            var point = e.GetCurrentPoint(this);

            if(m_drawingSurfaceInitialized == true)
            {
                InternalViewSystem.OnPointerReleasedManaged(point.Timestamp / 1000, (float)point.Position.X, (float)point.Position.Y, (int)point.PointerId); // send finger position and id
                m_tapRecognizer.OnRelease(point.Position.X, point.Position.Y, (int)point.PointerId, (int)(point.Timestamp / 1000));
            }
        }

        private void setBackButtonMode(bool videoMode)
        {
            if (m_captionView != null)
            {
                // Swaps only between the paired styles, compared by reference. A host-assigned
                // style that matches none of them is left unchanged.
                var style = m_captionView.BackButtonStyle;
                if (videoMode)
                {
                    if (style == BackButtonDefaultStyle)
                    {
                        m_captionView.BackButtonStyle = BackButtonVideoStyle;
                    }
                    else if (style == BackButtonRTLStyle)
                    {
                        m_captionView.BackButtonStyle = BackButtonRTLVideoStyle;
                    }
                }
                else
                {
                    if (style == BackButtonVideoStyle)
                    {
                        m_captionView.BackButtonStyle = BackButtonDefaultStyle;
                    }
                    else if (style== BackButtonRTLVideoStyle)
                    {
                        m_captionView.BackButtonStyle = BackButtonRTLStyle;
                    }
                }
            }
        }

        private void InternalViewSystem_RequestAdditionalFrame()
        {
            // Only sets the flag; drawing happens on the next Rendering callback.
            m_requestNewFrame = true;
        }

        private void DisplayProperties_OrientationChanged(object sender)
        {
            var displayOrientation = DisplayProperties.CurrentOrientation;
        }

        private void CompositionTarget_Rendering(object sender, object e)
        {
            // Call InternalViewSystem engine on the UI thread.
            if (m_requestNewFrame)
            {
                // Cleared before Render, so a request made during the render is kept for the next
                // frame.
                m_requestNewFrame = false;
                InternalViewSystem.Render();
            }            
        }

        private void StoreOrientation(DisplayOrientations displayOrientation)
        {
            // While blocked, only the latest requested orientation is kept; the timer tick applies
            // it.
            if (m_blockOrientationChange)
            {
                m_blockedOrientationToSet = displayOrientation;
                m_blockedOrientationPending = true;
            }
            else
            {
                CoreWindow window = CoreWindow.GetForCurrentThread(); 

                // Sizes come from the window bounds, not from the control's own size.
                m_mouseOverlayView.Height = window.Bounds.Height;
                m_mouseOverlayView.Width = window.Bounds.Width;
                m_Width = window.Bounds.Width;
                m_Height = window.Bounds.Height;
                if (m_captionView != null)
                {
                    m_captionView.SetOrientation(displayOrientation, window.Bounds);
                }
                m_videoUI.SetOrientation(displayOrientation, window.Bounds);

                // Notify the view system of the oriantation
                if (m_currentOrientation != displayOrientation)
                {
                    // The renderer is told only when the orientation actually changes; bounds and
                    // overlays are refreshed every time.
                    m_currentOrientation = displayOrientation;

                    InternalViewSystem.SetOrientation(m_currentOrientation.AlbumStoreCompOrientation());
                }
            }
        }

        public void SetVideoAutoPlay(bool enabled)
        {
            // Also read by CoreWindow_Activated when deciding whether to resume video.
            InternalViewSystem.VideoAutoPlay = enabled;
        }

        private void OverlayPlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Reports the index last selected by the renderer.
            OnPlayButtonPressed?.Invoke(sender, m_selectedIndex);
        }

        /// <summary>
        /// One per process: flushes the renderer's Direct3D state on suspend and on exit,
        /// independently of any control instance.
        /// </summary>
        private class AppEventHandler
        {
            public AppEventHandler()
            {
                CoreApplication.Exiting += CoreApplication_Exiting;
                CoreApplication.Suspending += CoreApplication_Suspending;
            }

            private void CoreApplication_Suspending(object sender, Windows.ApplicationModel.SuspendingEventArgs e)
            {
                AlbumStoreComp.AlbumAPI.ClearAndFlushD3D();
            }

            private void CoreApplication_Exiting(object sender, object e)
            {
                AlbumStoreComp.AlbumAPI.ClearAndFlushD3D();
            }

            /// <summary>
            /// The finalizer removes the app event subscriptions again.
            /// </summary>
            ~AppEventHandler()
            {
                CoreApplication.Exiting -= CoreApplication_Exiting;
                CoreApplication.Suspending -= CoreApplication_Suspending;
            }
        }

        private void CoreApplication_Suspending(object sender, Windows.ApplicationModel.SuspendingEventArgs e)
        {
            // Per-control trim, which runs alongside the static flush in AppEventHandler.
            InternalViewSystem.Trim();
        }

        private static AppEventHandler m_appEventHandler;

        public static IBuffer CreateIBuffer(int size)
        {
            // Static pass-through that allocates a buffer of the given size from the renderer
            // component.
            return AlbumStoreComp.AlbumAPI.CreateIBuffer(size);
        }

        private async Task UpdateMousePrevNextButtonState()
        {
            int count = await m_contentList.CountAsync();
            // Previous shows when the index is above 0, next when it is below count - 1. Example:
            // with count 3 and index 2, previous is visible and next is collapsed.
            m_mouseOverlayView.SetPrevButtonVisibility((m_contentList != null) && (count > 0) && (CurrentIndex > 0) ? Visibility.Visible : Visibility.Collapsed);
            m_mouseOverlayView.SetNextButtonVisibility((m_contentList != null) && (count > 0) && (CurrentIndex < count - 1) ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Adjust the point if in right to left mode.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private Point correctPointForRTL(Point point)
        {
            if (isRightToLeft())
            {
                // Mirrors across the cached window width. Example: width 1366 and X 100 give X
                // 1266.
                point.X = m_Width - point.X;
            }
            return point;
        }

        /// <summary>
        /// Adjust the caption alpha based on the type of content the item represents.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="gradient1"></param>
        /// <param name="gradient2"></param>
        private void CorrectCaptionColor(AlbumUserControlInterface.IMediaContentItem item, out Color gradient1, out Color gradient2)
        {
            // Videos get a flat 0x33 black. Photos get black fading from alpha 0x66 to 0.
            if (isPlayableVideo(item))
            {
                gradient1 = gradient2 = Color.FromArgb(VIDEO_BACKGROUND, 0x00, 0x00, 0x00);
            }
            else
            {
                gradient1 = Color.FromArgb(PHOTO_GRADIENT_START, 0x00, 0x00, 0x00);
                gradient2 = Color.FromArgb(PHOTO_GRADIENT_END, 0x00, 0x00, 0x00);
            }
        }

        private async Task AdjustBackgroundSize(int index)
        {
            DispatchedHandler showGradientAction = null;
            DispatchedHandler hideGradientAction = null;
            if (m_captionView != null)
            {
                IMediaContentItem inputItem = await m_contentList.GetAtAsync(index);
                // Videos switch the caption's full-screen background on; anything else switches it
                // off. Both changes are posted to the UI thread.
                if (isPlayableVideo(inputItem))
                {
                    showGradientAction = () =>
                    {
                        m_captionView.FullScreenBackgroundOn();
                    };
                    Dispatcher.RunAsync(CoreDispatcherPriority.High, showGradientAction);
                }
                else
                {
                    hideGradientAction = () =>
                    {
                        m_captionView.FullScreenBackgroundOff();
                    };
                    Dispatcher.RunAsync(CoreDispatcherPriority.High, hideGradientAction);
                }
            }
        }
        
        private bool isRightToLeft()
        {
            // True only for FlowDirection.RightToLeft.
            if (FlowDirection != FlowDirection.RightToLeft)
            {
                return false;
            }

            return true;
        }
    }
}
