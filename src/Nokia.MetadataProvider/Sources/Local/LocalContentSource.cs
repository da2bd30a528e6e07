/*
 * Presents the device's pictures library as a metadata source: folders become albums, and image
 * and video files become items. GetRootAlbumInternal builds the library's own album, and
 * GetChildrenInternal lists one folder's sub-folders and media in pages, turning each item into
 * Media through MakeMediaAsync. StartChecking stores a snapshot of every image and video in the
 * library, keyed by path with its modification time, and then subscribes to the library's change
 * event. On each event, Library_ContentsChanged takes a fresh snapshot, compares it with the
 * stored one, reports the differences grouped by folder, and keeps the fresh snapshot as the new
 * baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Sources.Local.Wrappers;
using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
using Windows.Storage;
using Windows.Storage.Search;

namespace Nokia.MetadataProvider.Sources.Local
{
    /// <summary>
    /// The device's pictures library: its folders are albums, its photos and videos items. No login: it is
    /// available at once. While checking, it watches the library and reports what was added, changed or deleted.
    /// </summary>
    internal class LocalContentSource : MetadataSourceBase
    {
        #region " Members "

        /// <summary>
        /// Used as the root album's title and as SourceName on every album and item built here.
        /// </summary>
        private readonly string _sourceName = "Local";
        private readonly IFolder _library;
        /// <summary>
        /// Maps each file path to the file and its last-modified time. It is null until
        /// StartChecking runs and is replaced after each successful comparison.
        /// </summary>
        private Dictionary<string, Tuple<IFile, DateTime>> _snapshot;

        #endregion

        #region " Properties "

        public override DateTime MinimumDateTime
        {
            get { return DateTime.MinValue; }
        }

        public override SourceType SourceType
        {
            get { return SourceType.Local; }
        }

        public override bool RequiresLogin
        {
            get { return false; }
        }

        public override bool CanLogout
        {
            get { return false; }
        }

        #endregion

        #region " Constructor "

        public LocalContentSource()
            : this(new StorageFolderWrapper(KnownFolders.PicturesLibrary))
        {
        }

        internal LocalContentSource(IFolder library)
            : base(isInternetDependent: false)
        {
            Ensure.IsNotNull("library", library);

            this._library = library;
            // The library path becomes this source's ID, which is copied into SourceID on every
            // album and item.
            this.ID = library.Path;
            this.CurrentAccountName = Environment.UserName;
            this.IsAvailable = true;
        }

        #endregion

        #region " Source Management Methods "

        public override Task<bool> InitializeAsync()
        {
            return Task.FromResult(true);
        }

        protected override Task<bool> LoginUIAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns false, which matches CanLogout being false.
        /// </summary>
        public override Task<bool> LogoutAsync()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Starts watching the library: from now on, its changes are reported as MetadataChanged.
        /// </summary>
        public override async Task StartChecking()
        {
            // Without this guard, a second call would take a new snapshot and subscribe the
            // handler a second time.
            if (this.IsChecking)
            {
                return;
            }

            // The baseline must exist before the event is subscribed, because the handler compares
            // against it. A later restart replaces it, so changes made while stopped are never
            // reported.
            this._snapshot = await this.TakeSnapshotAsync();
            this._library.ContentsChanged += this.Library_ContentsChanged;
            await this._library.StartFolderWatcherAsync();
            this.IsChecking = true;
        }

        public override void StopChecking()
        {
            if (!this.IsChecking)
            {
                return;
            }

            this._library.StopFolderWatcher();
            this._library.ContentsChanged -= this.Library_ContentsChanged;
            this.IsChecking = false;
        }

        #endregion

        #region " Media "

        protected override async Task<Album> GetRootAlbumInternal()
        {
            // The root has no parent, so its ParentId is null, its title is the source name, and
            // it is marked synthesized.
            return await this.MakeAlbumAsync(this._library, null);
        }

        /// <summary>
        /// The folder's albums, then its photos and videos (newest first if asked), from startOffset, itemCount of them
        /// (all if -1).
        /// </summary>
        protected override async Task<IEnumerable<Task<Media>>> GetChildrenInternal(Album album, bool newestFirst, bool onlyAlbums, int startOffset, int itemCount, int chunksize, CancellationToken cancel)
        {
            var enumerator = new AsyncEnumerator<Album, Media, IItem>()
            {
                Initializer = async a =>
                {
                    // The root album's Path is the library path, so the library is reused; other
                    // albums are looked up by their Path, which MakeAlbumAsync sets to the folder
                    // path.
                    IFolder folder = a.Path == this._library.Path ? this._library : await this._library.GetFolderFromPathAsync(a.Path);
                    var children = new List<IItem>();
                    foreach (Task<IItem> child in await folder.EnumerateItemsAsync(StorageFolderWrapper.BatchSize))
                    {
                        IItem item = await child;
                        var file = item as IFile;
                        // Folders are always kept. Files are kept only when onlyAlbums is false
                        // and they are an image or video. Items that come back null are skipped.
                        if (item != null && (file == null || (!onlyAlbums && (file.IsImage || file.IsVideo))))
                        {
                            children.Add(item);
                        }
                    }

                    // Folders and files are sorted together by creation date, and every child has
                    // to be gathered before paging. When newestFirst is false, the enumeration
                    // order is kept.
                    IEnumerable<IItem> page = newestFirst ? children.OrderByDescending(c => c.DateCreated) : (IEnumerable<IItem>)children;
                    page = page.Skip(startOffset);
                    // For example, with 10 children, startOffset 4 and itemCount 3, the children
                    // at positions 4 to 6 are taken. Any negative itemCount takes all 6 that
                    // remain after the offset.
                    var result = (itemCount >= 0 ? page.Take(itemCount) : page).ToList();
                    // This receives the size of the page, not the folder's total.
                    this.OnChildFilesChanged(result.Count);
                    return result;
                },
                CurrentAsyncGetter = item => this.MakeMediaAsync(item, album)
            };

            await enumerator.Initialize(album);
            return enumerator;
        }

        #endregion

        #region " Private Methods "

        /// <summary>
        /// The folder's album; its count is of its sub-folders, photos and videos.
        /// </summary>
        private async Task<Album> MakeAlbumAsync(IFolder folder, Album parent)
        {
            // The count covers sub-folders plus image and video files; other files are excluded.
            ICollection<IItem> children = await folder.GetItemsAsync();
            return new Album(this)
            {
                Count = children.Count(c => !(c is IFile file) || file.IsImage || file.IsVideo),
                ID = folder.Path,
                Path = folder.Path,
                Title = folder == this._library ? this._sourceName : folder.DisplayName,
                Created = folder.DateCreated,
                ParentId = parent != null ? parent.ID : null,
                Source = SourceType.Local,
                SourceID = this.ID,
                SourceName = this._sourceName,
                IsSynthesized = folder == this._library
            };
        }

        private async Task<Media> MakeMediaAsync(IItem item, Album parent)
        {
            // Basic info is read for folders as well, because a folder's album takes its
            // LastModified from it.
            IBasicInfo basic = await item.GetBasicInfoAsync();
            var file = item as IFile;
            if (file == null)
            {
                // Any item that is not a file is treated as a folder.
                Album album = await this.MakeAlbumAsync((IFolder)item, parent);
                album.LastModified = basic.DateModified;
                return album;
            }

            Item media;
            if (file.IsVideo)
            {
                // A video's Taken value is the file's creation date, while an image's comes from
                // the date taken in its properties.
                IVideoInfo info = await file.GetVideoInfoAsync();
                media = new Video
                {
                    Duration = info.Duration,
                    Bitrate = info.Bitrate,
                    Width = info.Width,
                    Height = info.Height,
                    Latitude = info.Latitude,
                    Longitude = info.Longitude,
                    Taken = file.DateCreated
                };
            }
            else
            {
                IImageInfo info = await file.GetImageInfoAsync();
                media = new Item
                {
                    Width = info.Width,
                    Height = info.Height,
                    Latitude = info.Latitude,
                    Longitude = info.Longitude,
                    CameraManufacturer = info.CameraManufacturer,
                    CameraModel = info.CameraModel,
                    Taken = info.DateTaken
                };
            }

            media.Created = file.DateCreated;
            media.LastModified = basic.DateModified;
            media.FileSize = basic.Size;
            return this.Identify(media, file, parent);
        }

        /// <summary>
        /// Sets what names the file's media: its path, names, album and source.
        /// </summary>
        private Item Identify(Item media, IFile file, Album parent)
        {
            // ID and Path are both the file path, the same key the snapshots use. This lets a
            // deleted file, which can no longer be read, get the same ID it had when listed.
            media.ID = file.Path;
            media.Path = file.Path;
            media.FileName = file.Name;
            media.Title = file.DisplayName;
            media.ParentId = parent.ID;
            media.Source = SourceType.Local;
            media.SourceID = this.ID;
            media.SourceName = this._sourceName;
            return media;
        }

        /// <summary>
        /// The library's photos and videos (in all its folders), by path, with the time each was last modified.
        /// </summary>
        private async Task<Dictionary<string, Tuple<IFile, DateTime>>> TakeSnapshotAsync()
        {
            var snapshot = new Dictionary<string, Tuple<IFile, DateTime>>();
            // The deep query covers every sub-folder. Assigning through the indexer means a
            // repeated path overwrites its entry instead of throwing.
            foreach (IFile file in (await this._library.GetItemsAsync(depth: FolderDepth.Deep)).OfType<IFile>().Where(f => f.IsImage || f.IsVideo))
            {
                snapshot[file.Path] = Tuple.Create(file, (await file.GetBasicInfoAsync()).DateModified);
            }
            return snapshot;
        }

        /// <summary>
        /// Compares the library with the last look at it: the photos and videos added, changed (modified since) and
        /// deleted are reported, grouped by their folder.
        /// </summary>
        private async void Library_ContentsChanged(object sender, EventArgs e)
        {
            // The handler is async void, so an exception would reach no caller; everything runs
            // inside the try.
            try
            {
                // The baseline is captured before the await because _snapshot is reassigned once
                // the comparison finishes.
                Dictionary<string, Tuple<IFile, DateTime>> previous = this._snapshot;
                Dictionary<string, Tuple<IFile, DateTime>> current = await this.TakeSnapshotAsync();

                var changes = new List<MetadataChanges>();
                await this.AddChangesAsync(changes, ChangeType.Added, current.Keys.Except(previous.Keys).Select(p => current[p].Item1));
                // A file is reported as modified only if its time is later than before. An equal
                // or earlier time reports nothing.
                await this.AddChangesAsync(changes, ChangeType.Modified, current.Keys.Where(p => previous.ContainsKey(p) && current[p].Item2 > previous[p].Item2).Select(p => current[p].Item1));
                // Deleted entries use the IFile from the old snapshot, since the file is gone.
                await this.AddChangesAsync(changes, ChangeType.Deleted, previous.Keys.Except(current.Keys).Select(p => previous[p].Item1));
                // The baseline is replaced only after all three comparisons succeed. If one
                // throws, the old baseline stays, and the next event reports those changes against
                // it.
                this._snapshot = current;
                // Changes that touch only non-media files raise no event.
                if (changes.Count > 0)
                {
                    this.OnMetadataChanged(changes);
                }
            }
            catch (Exception)
            {
                // the library changed again while it was read: the next change reports it
            }
        }

        private async Task AddChangesAsync(List<MetadataChanges> changes, ChangeType type, IEnumerable<IFile> files)
        {
            // One MetadataChanges is produced per folder and change type. For example, adding
            // x.jpg and y.mp4 to the same folder gives one entry holding two media.
            foreach (var folder in files.GroupBy(f => System.IO.Path.GetDirectoryName(f.Path)))
            {
                // The parent is built from the path alone, because the folder may no longer exist.
                // The library root gets the source name as its title, and any other folder gets
                // its last path segment; Count and Created are left unset.
                Album parent = new Album(this)
                {
                    ID = folder.Key,
                    Path = folder.Key,
                    Title = folder.Key == this._library.Path ? this._sourceName : System.IO.Path.GetFileName(folder.Key),
                    Source = SourceType.Local,
                    SourceID = this.ID,
                    SourceName = this._sourceName
                };
                var media = new List<Media>();
                foreach (IFile file in folder)
                {
                    // Deleted files are only identified, as a Video or an Item based on the old
                    // file's IsVideo. Added and modified files are read in full.
                    media.Add(type == ChangeType.Deleted ? this.Identify(file.IsVideo ? new Video() : new Item(), file, parent) : await this.MakeMediaAsync(file, parent));
                }
                changes.Add(new MetadataChanges(parent, type, media));
            }
        }

        #endregion
    }
}
