/*
 * Base class for metadata sources. It checks availability, then hands work to overridable methods,
 * and raises change events. Public fetch methods (GetChildren, GetRootAlbum, GetRootAlbums,
 * GetCameraRoll) first check IsAvailable, then pass their arguments to a protected Internal method
 * that a subclass supplies. Setting IsAvailable is what raises IsAvailableChanged. Other events
 * fire only when a subclass or caller invokes the matching public On method. LoginAsync first
 * tries InitializeAsync and falls back to LoginUIAsync only when that yields false and the source
 * reports RequiresLogin.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Sources.Nca;
using Nokia.MetadataProvider.Sources.SkyDrive;

namespace Nokia.MetadataProvider.Sources
{
    abstract class MetadataSourceBase : IMetadataSource, INotifyMetadataChanged
    {
        /// <summary>
        /// Raised from the IsAvailable setter with the new value, and only when the value actually
        /// differs from the stored one.
        /// </summary>
        public event EventHandler<EventArgs<bool>> IsAvailableChanged;
        /// <summary>
        /// Raised by OnChildFilesChanged, which carries the count it is given.
        /// </summary>
        public event EventHandler<EventArgs<int>> GetChildFilesChanged;

        /// <summary>
        /// Returned unchanged by the default GetFilesCount. It stays 0 unless a subclass assigns
        /// it.
        /// </summary>
        protected int _totalFilesCount;
        private bool _isAvailable;
        #region Properties.

        public virtual bool CanLogout { get { return true; } }
        public string CurrentAccountName { get; protected set; }
        public string ID { get; protected set; }

        public bool IsAvailable
        {
            get
            {
                return _isAvailable;
            }

            protected set
            {
                // Comparing first means assigning the current value again raises nothing. For
                // example, setting true twice in a row fires IsAvailableChanged once.
                if (_isAvailable != value)
                {
                    _isAvailable = value;
                    this.OnIsAvailableChanged(value);
                }
            }
        }

        #endregion

        #region Events.

        public event EventHandler<EventArgs<IEnumerable<MetadataChanges>>> MetadataChanged;
        public event EventHandler FetchDirectoryStarted;
        public event EventHandler FetchDirectoryCompleted;

        #endregion

        #region Abstracts.

        public abstract DateTime MinimumDateTime { get; }

        public abstract bool RequiresLogin { get; }

        public abstract SourceType SourceType { get; }

        #endregion

        #region Public methods.

        public void OnMetadataChanged(IEnumerable<MetadataChanges> changes)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if a subscriber detaches between them.
            var metadataChanged = this.MetadataChanged;
            if (metadataChanged != null)
            {
                metadataChanged(this, new EventArgs<IEnumerable<MetadataChanges>>(changes));
            }
        }

        public void OnFetchDirectoryStarted()
        {
            if (this.FetchDirectoryStarted != null)
            {
                // Sender is this source, but the event arguments are null, so handlers must not
                // read them.
                this.FetchDirectoryStarted(this, null);
            }
        }

        public void OnFetchDirectoryCompleted()
        {
            if (this.FetchDirectoryCompleted != null)
            {
                this.FetchDirectoryCompleted(this, null);
            }
        }
        #endregion

        #region Methods.

        #region IMetadataSource methods.
        /// <summary>
        /// Subclasses set this. The base class never changes it.
        /// </summary>
        public bool IsChecking { get; protected set; }

        #region Start/Stop checking methods.

        public virtual async Task StartChecking()
        {
            // The default rejects checking. A source that supports it overrides both StartChecking
            // and StopChecking.
            throw new NotSupportedException();
        }

        public virtual void StopChecking()
        {
            throw new NotSupportedException();
        }

        #endregion

        protected MetadataSourceBase(bool isInternetDependent)
        {
        }

        public void StopNca()
        {
            // Does nothing for any other source type. The stop goes through the static
            // NcaPeerSource.ServiceHelper, not through this instance.
            if (this is NcaPeerSource)
            {
                NcaPeerSource.ServiceHelper.StopNca();
            }
        }

        #region Providing Metadata.

        /// <summary>
        /// Gets child files and albums.
        /// </summary>
        /// <param name="album">Base album.</param>
        /// <param name="newestFirst">If true, result will contain newest files first else old files first.</param>
        /// <param name="onlyAlbums">If true, result will provide only albums no files.</param>
        /// <param name="startIndex">A value indicating the first item toreturn. Optional.</param>
        /// <param name="itemCount">Total number of item to be fetched if the value is not -1. Optional.</param>
        /// <param name="chunksize">Number of items to return in one chunk. Optional.</param>
        /// <param name="cancel">Cancellation token to cancel fetching.</param>
        /// <returns>Task of list to get the child files and albums of a parent.</returns>
        public async Task<IEnumerable<Task<Media>>> GetChildren(Album album, bool newestFirst, bool onlyAlbums,
            int startIndex = 0, int itemCount = -1, int chunksize = 0, CancellationToken cancel = default(CancellationToken))
        {
            // An unavailable source throws InvalidOperationException instead of returning an empty
            // result. The optional arguments pass through as given, with defaults startIndex 0,
            // itemCount -1 and chunksize 0.
            if (this.IsAvailable)
            {
                return await this.GetChildrenInternal(album, newestFirst, onlyAlbums, startIndex, itemCount, chunksize, cancel);
            }
            else
            {
                throw new InvalidOperationException("This IMetadataSource is currently unavailable.");
            }
        }

        /// <summary>
        /// Each element is its own task that resolves to a Media, so callers can await items one at
        /// a time.
        /// </summary>
        protected abstract Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startIndex, int itemCount, int chunksize, CancellationToken cancel);

        /// <summary>
        /// Gets the root album of this source.
        /// </summary>
        /// <returns>Task with a root album.</returns>
        public async Task<Album> GetRootAlbum()
        {
            if (this.IsAvailable)
            {
                return await this.GetRootAlbumInternal();
            }
            else
            {
                throw new InvalidOperationException("This IMetadataSource is currently unavailable.");
            }
        }

        protected abstract Task<Album> GetRootAlbumInternal();

        public async Task<List<Album>> GetRootAlbums()
        {
            if (this.IsAvailable)
            {
                // Only SkyDriveSource instances reach GetRootAlbumsInternal. Any other source
                // throws the same unavailable message even while IsAvailable is true.
                if (this is SkyDriveSource)
                {
                    return await this.GetRootAlbumsInternal();
                }
                else
                {
                    throw new InvalidOperationException("This IMetadataSource is currently unavailable.");
                }
            }
            else
            {
                throw new InvalidOperationException("This IMetadataSource is currently unavailable.");
            }
        }

        protected virtual Task<List<Album>> GetRootAlbumsInternal()
        {
            // Because GetRootAlbums calls this only for SkyDriveSource, that type has to override
            // it for the call to succeed.
            throw new InvalidOperationException("Getting root albums not supported.");
        }

        #endregion

        public async Task<Album> GetCameraRoll()
        {
            if (this.IsAvailable)
            {
                // Same availability guard as GetRootAlbum, then delegates to the overridable
                // camera-roll fetch.
                return await this.GetCameraRollInternal();
            }
            else
            {
                throw new InvalidOperationException("This IMetadataSource is currently unavailable.");
            }
        }

        protected virtual Task<Album> GetCameraRollInternal()
        {
            // Sources that do not override this make GetCameraRoll throw even when available.
            throw new InvalidOperationException("Getting camera roll not supported.");
        }

        #region Login and Initialize.

        /// <summary>
        /// Logs out user to reset the source.
        /// </summary>
        /// <returns>Task indicating whether the log out was successful or not.</returns>
        public abstract Task<bool> LogoutAsync();

        /// <summary>
        /// Login to source.
        /// If an UI is required then it will be displayed.
        /// </summary>
        /// <returns>True if login was successful false otherwise.</returns>
        public async Task<bool> LoginAsync()
        {
            bool isLoggedIn = false;

            try
            {
                // Any exception from InitializeAsync is swallowed and treated the same as a false
                // result, so the UI fallback below still runs.
                isLoggedIn = await this.InitializeAsync();
            }
            catch (Exception) { }
            if (!isLoggedIn)
            {
                // A source that does not require login returns false here without showing UI.
                // Exceptions from LoginUIAsync are not caught and reach the caller.
                if (this.RequiresLogin)
                {
                    isLoggedIn = await this.LoginUIAsync();

                }
            }

            return isLoggedIn;
        }

        /// <summary>
        /// InitializeAsync  the source in case of pre determined credentials.
        /// </summary>
        /// <returns>True if init is successful false otherwise.</returns>
        public abstract Task<bool> InitializeAsync();

        protected abstract Task<bool> LoginUIAsync();

        #endregion

        public virtual async Task<int> GetFilesCount()
        {
            // Returns the stored count without querying the source.
            return this._totalFilesCount;
        }

        /// <summary>
        /// Empty hook. Subclasses override it along with CancelListenMediaEvents.
        /// </summary>
        public virtual void ListenMediaEvents()
        {
        }

        public virtual void CancelListenMediaEvents()
        {
        }

        private void InternetAccessStatusChanged(object sender, bool isInternetOn)
        {
            // Only loss of access changes availability. A true argument leaves IsAvailable as it
            // was.
            if (!isInternetOn)
            {
                this.IsAvailable = false;
            }
        }

        private void OnIsAvailableChanged(bool isAvailable)
        {
            // Uses the same local-copy pattern as OnMetadataChanged. It is called only from the
            // IsAvailable setter, after the field has been updated.
            var isAvailableChanged = this.IsAvailableChanged;
            if (isAvailableChanged != null)
            {
                isAvailableChanged(this, new EventArgs<bool>(isAvailable));
            }
        }

        /// <summary>
        /// Public, so code outside the source can report a new child file count to subscribers.
        /// </summary>
        public void OnChildFilesChanged(int count)
        {
            var onFilesCountChangedEvent = this.GetChildFilesChanged;
            if (onFilesCountChangedEvent != null)
            {
                onFilesCountChangedEvent(this, new EventArgs<int>(count));
            }
        }

        #endregion

        #endregion
    }
}
