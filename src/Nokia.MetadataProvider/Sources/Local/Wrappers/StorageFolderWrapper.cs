/*
 * Adapts a Windows Runtime StorageFolder to the program's IFolder abstraction by forwarding
 * properties and operations to the wrapped folder and returning results as IItem, IFile or IFolder
 * wrappers. Folder contents can be read in one query or in batches through an
 * AsyncBatchEnumerator, whose initializer builds a fresh query for each batch. A deep folder query
 * can be held to watch for changes and relay them as the ContentsChanged event.
 * StartFolderWatcherAsync must run before StopFolderWatcher, which dereferences the stored query.
 */
namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.Storage;
    using Windows.Storage.FileProperties;
    using Windows.Storage.Search;

    using Nokia.MetadataProvider.Common;
    using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;

    /// <summary>
    /// Wrapper for StorageFolder class
    /// </summary>
    internal class StorageFolderWrapper : IFolder
    {
        /// <summary>
        /// Default number of items requested per batch by EnumerateItemsAsync.
        /// </summary>
        public const uint BatchSize = 200;

        #region Properties

        public DateTime DateCreated
        {
            get { return this.InnerFolder.DateCreated.DateTime; }
        }

        public string DisplayName
        {
            get { return this.InnerFolder.DisplayName; }
        }

        /// <summary>
        /// The wrapped folder, set once by the constructor, which rejects null through Ensure.
        /// </summary>
        public StorageFolder InnerFolder { get; private set; }

        public string Name
        {
            get { return this.InnerFolder.Name; }
        }

        public string Path
        {
            get { return this.InnerFolder.Path; }
        }
        #endregion

        #region Events

        /// <summary>
        /// Watcher query, null until StartFolderWatcherAsync runs and null again after
        /// StopFolderWatcher.
        /// </summary>
        private StorageFolderQueryResult _folderQuery;
        public event EventHandler ContentsChanged;

        #endregion
        
        #region Constructors

        public StorageFolderWrapper(StorageFolder folder)
        {
            Ensure.IsNotNull("folder", folder);

            this.InnerFolder = folder;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Picks the wrapper by runtime type: a StorageFile gets StorageFileWrapper, and anything
        /// else is cast to StorageFolder, so an item that is neither throws InvalidCastException.
        /// </summary>
        public static IItem CreateWrapper(IStorageItem item)
        {
            Ensure.IsNotNull("item", item);

            var file = item as StorageFile;

            return file != null ? new StorageFileWrapper(file) : new StorageFolderWrapper((StorageFolder)item) as IItem;
        }
        
        #endregion

        #region IItem members

        public async Task DeleteAsync()
        {
            await this.InnerFolder.DeleteAsync();
        }

        public async Task<IEnumerable<Task<IItem>>> EnumerateItemsAsync(uint batchSize = BatchSize, PropertyPrefetchOptions prefetch = PropertyPrefetchOptions.None, FolderDepth depth = FolderDepth.Shallow)
        {
            var enumerator = new AsyncBatchEnumerator<StorageFolder, IItem, IStorageItem>((int)batchSize);

            // Runs for each batch with the folder and a start index, building a new query with the
            // requested depth and prefetch options each time.
            enumerator.BatchInitializer = async (folder, start, end) =>
            {
                var options = new QueryOptions { FolderDepth = depth };

                options.SetPropertyPrefetch(prefetch, null);
                var query = folder.CreateItemQueryWithOptions(options);

                // Given a start of 200 and a batch size of 200, this requests items 200 through
                // 399; the end argument is not used.
                return await query.GetItemsAsync((uint)start, batchSize);
            };

            enumerator.CurrentGetter = item => CreateWrapper(item);

            await enumerator.Initialize(this.InnerFolder);

            return enumerator;
        }

        public async Task<IBasicInfo> GetBasicInfoAsync()
        {
            var result = await this.InnerFolder.GetBasicPropertiesAsync();
            var info = new BasicPropertiesWrapper(result);

            return info;
        }

        public async Task<IFile> GetFileFromPathAsync(string path)
        {
            Ensure.IsNotNullOrWhiteSpace("path", path);

            // Static lookup of an absolute path, independent of the wrapped folder.
            var file = await StorageFile.GetFileFromPathAsync(path);

            return new StorageFileWrapper(file);
        }

        public async Task<IFolder> GetFolderFromPathAsync(string path)
        {
            Ensure.IsNotNullOrWhiteSpace("path", path);

            // Also a static lookup, so the result need not lie under this folder.
            var file = await StorageFolder.GetFolderFromPathAsync(path);

            return new StorageFolderWrapper(file);
        }

        public async Task<ICollection<IItem>> GetItemsAsync(PropertyPrefetchOptions prefetch = PropertyPrefetchOptions.None, FolderDepth depth = FolderDepth.Shallow)
        {
            var options = new QueryOptions { FolderDepth = depth };

            options.SetPropertyPrefetch(prefetch, null);
            var query = this.InnerFolder.CreateItemQueryWithOptions(options);

            // Fetches every matching item in a single call, with no paging.
            IReadOnlyList<IStorageItem> items = await query.GetItemsAsync();

            return items.Select(x => CreateWrapper(x)).ToList();
        }

        public async Task StartFolderWatcherAsync()
        {
            // Deep depth makes changes inside nested subfolders raise the event too.
            var queryOptions = new QueryOptions { FolderDepth = FolderDepth.Deep };
            this._folderQuery = this.InnerFolder.CreateFolderQueryWithOptions(queryOptions);

            this._folderQuery.ContentsChanged += _folderQuery_ContentsChanged;

            // If the query result is not iterated over, the query change will not be detected.
            await this._folderQuery.GetFoldersAsync();
        }

        public void StopFolderWatcher()
        {
            // Assumes StartFolderWatcherAsync has run, since the stored query is dereferenced
            // here.
            this._folderQuery.ContentsChanged -= _folderQuery_ContentsChanged;
            this._folderQuery = null;
        }

        #endregion

        #region Event handlers

        private void OnContentsChanged()
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            var eventHandler = this.ContentsChanged;

            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adapts the query's event signature to the wrapper's ContentsChanged event.
        /// </summary>
        private void _folderQuery_ContentsChanged(IStorageQueryResultBase sender, object args)
        {
            this.OnContentsChanged();
        }

        #endregion
    }
}
