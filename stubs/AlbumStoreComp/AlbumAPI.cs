// Plain stand-in for AlbumStoreComp, the native Direct3D album renderer (a WinRT component) that the album
// viewer controls drive. It draws nothing: it keeps the state that its callers read back (content, index,
// orientation, video state, saved view state) and raises its events where a call implies them.
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using AlbumUserControlInterface;
using Windows.Storage.Streams;

namespace AlbumStoreComp
{
    public enum ControlEventType
    {
        TouchButtonFlickNext,
        TouchButtonFlickPrevious,
        KeyFlickNext,
        KeyFlickPrevious,
        KeyZoomIn,
        KeyZoomOut,
        CompassIncreaseFov,
        CompassDecreaseFov,
    }

    public enum MediaEventType
    {
        SourceOpen,
        VideoBeginsPlayback,
        Playing,
        Paused,
        Stopped,
    }

    public enum Orientation
    {
        Unknown,
        NormalPortrait,
        UpsideDownPortrait,
        NormalLandscape,
        UpsideDownLandscape,
    }

    public delegate void ImageInteractionStartedHandler(object sender);
    public delegate void BeforeTearDownHandler(object sender, object state);
    public delegate void ContentRemovedHandler(object sender, string uri);
    public delegate void FlickStartedHandler(object sender);
    public delegate void GoingToSemanticViewHandler(object sender, IBuffer screenshotBGRAData, int width, int height);
    public delegate void MediaEventHandler(object sender, MediaEventType eventCode);
    public delegate void IndexSelectedHandler(object sender, int index);
    public delegate void IndexChangedHandler(object sender, int index, string uri);
    public delegate void SemanticZoomStateChangedHandler(object sender, bool active);
    public delegate void RequestAdditionalFrameHandler();
    public delegate void ImageDecodeExceptionHandler(object sender, string fileName, string msg, string extra);
    public delegate void UnhandledExceptionHandler(object sender, string msg, string extra);

    public static class ObjectTracker
    {
        internal static int s_objectCount;

        public static int getObjectCount()
        {
            return s_objectCount;
        }
    }

    public sealed class AlbumAPI
    {
        private const string SavedIndexKey = "CurrentIndex";
        private const float FlickDistance = 50;

        private IMediaContentList m_content;
        private int m_count;
        private int m_currentIndex;
        private string m_currentUri;
        private bool m_currentFailed;
        private bool m_semanticZoomActive;
        private float m_pressedX;
        private int? m_pressedPointerId;
        private readonly RegionOfInterest m_viewport = new RegionOfInterest();

        public event ImageInteractionStartedHandler OnImageInteractionStarted;
        public event BeforeTearDownHandler OnBeforeTearDown;
        public event ContentRemovedHandler OnContentRemoved;
        public event FlickStartedHandler OnFlickStarted;
        public event GoingToSemanticViewHandler OnGoingToSemanticView;
        public event MediaEventHandler OnMediaEvent;
        public event MediaEventHandler OnVideoMediaEvent;
        public event IndexSelectedHandler OnIndexSelected;
        public event IndexChangedHandler OnIndexChanged;
        public event SemanticZoomStateChangedHandler OnSemanticZoomStateChanged;
        public event RequestAdditionalFrameHandler RequestAdditionalFrame;
#pragma warning disable CS0067 // raised by the native renderer's own thread only
        public event ImageDecodeExceptionHandler RenderThreadImageDecodeException;
        public event UnhandledExceptionHandler RenderThreadUnhandledException;
#pragma warning restore CS0067

        public AlbumAPI(bool useSemanticZoom, bool optimizeForLowMem, bool reserved1, bool reserved2)
        {
            Interlocked.Increment(ref ObjectTracker.s_objectCount);
        }

        ~AlbumAPI()
        {
            Interlocked.Decrement(ref ObjectTracker.s_objectCount);
        }

        public static void ClearAndFlushD3D()
        {
        }

        public static IBuffer CreateIBuffer(int size)
        {
            return new byte[size].AsBuffer();
        }

        public bool IsRightToLeft { get; set; }
        public float MaxPointerXPosition { get; set; }
        public float MaxPointerYPosition { get; set; }
        public int RenderThreadId { get; private set; }
        public Orientation Orientation { get; private set; }

        public int CurrentIndex
        {
            get { return m_currentIndex; }
            set { MoveTo(value); }
        }

        public void SetContent(IMediaContentList content, int startIndex, bool rightToLeft, IDictionary<string, string> savedState)
        {
            m_content = content;
            IsRightToLeft = rightToLeft;
            string saved;
            if (savedState != null && savedState.TryGetValue(SavedIndexKey, out saved))
            {
                int.TryParse(saved, out startIndex);
            }
            MoveTo(startIndex);
        }

        public void SetErrorMessageImageData(IBuffer data, int width, int height)
        {
        }

        public void SetOrientation(Orientation orientation)
        {
            Orientation = orientation;
            RequestAdditionalFrame?.Invoke();
        }

        public void StartRenderer()
        {
            RenderThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public void StopRenderer()
        {
            PauseVideo();
            TearDown();
        }

        public void Render()
        {
        }

        /// <summary>Frees the renderer's resources (the app is suspending): the view state is reported first.</summary>
        public void Trim()
        {
            TearDown();
        }

        private void TearDown()
        {
            if (m_content != null)
            {
                OnBeforeTearDown?.Invoke(this, new Dictionary<string, string> { { SavedIndexKey, m_currentIndex.ToString() } });
            }
        }

        public void DebugFillTextureCache()
        {
        }

        public IRegionOfInterest GetCurrentViewport()
        {
            return m_viewport;
        }

        public bool HasCurrentViewFailed()
        {
            return m_currentFailed;
        }

        public string GetCurrentUri()
        {
            return m_currentUri;
        }

        public async void RemoveContentItemAt(int index)
        {
            IMediaContentItem item = await m_content.GetAtAsync(index);
            OnContentRemoved?.Invoke(this, item?.GetSource()?.Uri);
            MoveTo(System.Math.Min(index, await m_content.CountAsync() - 1));
        }

        public void OnPointerPressedManaged(ulong timestamp, float x, float y, int pointerId)
        {
            m_pressedX = x;
            m_pressedPointerId = pointerId;
            OnImageInteractionStarted?.Invoke(this);
        }

        public void OnPointerMovedManaged(ulong timestamp, float x, float y, int pointerId)
        {
        }

        /// <summary>A horizontal swipe of more than FlickDistance flicks to the next or previous item (on the pressed pointer's first release only).</summary>
        public void OnPointerReleasedManaged(ulong timestamp, float x, float y, int pointerId)
        {
            if (m_pressedPointerId != pointerId)
            {
                return;
            }

            m_pressedPointerId = null;
            float distance = IsRightToLeft ? x - m_pressedX : m_pressedX - x;
            if (distance > FlickDistance || distance < -FlickDistance)
            {
                Flick(distance > 0 ? 1 : -1);
            }
        }

        public void OnControlEvent(ControlEventType controlEvent)
        {
            switch (controlEvent)
            {
                case ControlEventType.TouchButtonFlickNext:
                case ControlEventType.KeyFlickNext:
                    Flick(1);
                    break;
                case ControlEventType.TouchButtonFlickPrevious:
                case ControlEventType.KeyFlickPrevious:
                    Flick(-1);
                    break;
                case ControlEventType.KeyZoomOut:
                    if (!m_semanticZoomActive)
                    {
                        m_semanticZoomActive = true;
                        OnSemanticZoomStateChanged?.Invoke(this, true);
                        OnGoingToSemanticView?.Invoke(this, null, 0, 0);
                    }
                    break;
            }
        }

        public void SetSemanticZoomInitialRadius(float radius)
        {
        }

        public void SetSemanticZoomSpeedMultiplyer(float speedMultiplier)
        {
        }

        public void SetSemanticZoomCenter(float xCenter, float yCenter)
        {
        }

        public void SetSemanticZoomFinalRadius(float radius)
        {
        }

        public void CancelSemanticZoom()
        {
            if (m_semanticZoomActive)
            {
                m_semanticZoomActive = false;
                OnSemanticZoomStateChanged?.Invoke(this, false);
            }
        }

        // Video of the current item
        public bool CurrentIsPlayableMedia { get; private set; }
        public bool VideoCanPlay { get { return CurrentIsPlayableMedia; } }
        public bool VideoAutoPlay { get; set; }
        public bool VideoIsEnded { get; private set; }
        public bool VideoIsPaused { get; private set; }
        public double VideoDuration { get { return double.NaN; } }
        public double VideoCurrentTime { get; set; }
        public double VideoVolume { get; set; }

        public bool VideoIsPlaying
        {
            get
            {
                return m_videoIsPlaying;
            }
            set
            {
                if (value)
                {
                    PlayVideo();
                }
                else if (m_videoIsPlaying)
                {
                    PauseVideo();
                }
            }
        }

        private bool m_videoIsPlaying;

        public void PlayVideo()
        {
            if (VideoCanPlay && !m_videoIsPlaying)
            {
                m_videoIsPlaying = true;
                VideoIsPaused = false;
                RaiseMediaEvent(MediaEventType.Playing);
                OnMediaEvent?.Invoke(this, MediaEventType.VideoBeginsPlayback);
            }
        }

        public void PauseVideo()
        {
            if (m_videoIsPlaying)
            {
                m_videoIsPlaying = false;
                VideoIsPaused = true;
                RaiseMediaEvent(MediaEventType.Paused);
            }
        }

        private void RaiseMediaEvent(MediaEventType eventCode)
        {
            OnMediaEvent?.Invoke(this, eventCode);
            OnVideoMediaEvent?.Invoke(this, eventCode);
        }

        private void Flick(int delta)
        {
            int index = m_currentIndex + delta;
            if (m_content != null && index >= 0 && index < m_count)
            {
                OnFlickStarted?.Invoke(this);
                MoveTo(index);
            }
        }

        private async void MoveTo(int index)
        {
            m_currentIndex = index;
            if (m_content == null)
            {
                return;
            }

            PauseVideo();
            m_count = await m_content.CountAsync();
            IMediaContentItem item = index >= 0 && index < m_count ? await m_content.GetAtAsync(index) : null;
            IMediaContentSource source = item?.GetSource();
            m_currentUri = source?.Uri;
            m_currentFailed = source == null;
            CurrentIsPlayableMedia = source?.MimeType?.StartsWith("video/") == true;
            VideoIsEnded = false;
            VideoCurrentTime = 0;

            OnIndexChanged?.Invoke(this, index, m_currentUri);
            OnIndexSelected?.Invoke(this, index);
            RequestAdditionalFrame?.Invoke();
            if (CurrentIsPlayableMedia && VideoAutoPlay)
            {
                PlayVideo();
            }
        }

        private sealed class RegionOfInterest : IRegionOfInterest
        {
        }
    }
}
