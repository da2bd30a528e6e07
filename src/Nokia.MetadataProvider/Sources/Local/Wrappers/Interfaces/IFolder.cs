using Windows.Storage.FileProperties;
using Windows.Storage.Search;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces
{
    /// <summary>
    /// EnumerateItemsAsync has two levels. The outer task yields a sequence of tasks, and each
    /// inner task yields one IItem, so callers await both. With the defaults, nothing is prefetched
    /// and a shallow depth leaves out subfolder contents. GetItemsAsync uses the same defaults but
    /// returns everything at once. StartFolderWatcherAsync is asynchronous but StopFolderWatcher is
    /// not. Await the start before relying on ContentsChanged.
    /// </summary>
    internal interface IFolder : IItem
    {
        /// <summary>
        /// This is raised when something changes inside folder.
        /// </summary>
        event EventHandler ContentsChanged;

        /// <summary>
        /// Start enumerating the folder and return the items via batches.
        /// </summary>
        /// <param name="batchSize">Batch size that is used in enumeration.</param>
        /// <param name="prefetch">Specifies how data should be prefetched.</param>
        /// <param name="depth">Specifies if subfolders' contents should be included in the enumeration.</param>
        /// <returns>Tasks that are completed when batch has been fetched. Each batch is a task itself.</returns>
        Task<IEnumerable<Task<IItem>>> EnumerateItemsAsync(uint batchSize, PropertyPrefetchOptions prefetch = PropertyPrefetchOptions.None, FolderDepth depth = FolderDepth.Shallow);

        /// <summary>
        /// Gets file from path without looping through the whole tree.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <returns>File from path, null if not found.</returns>
        Task<IFile> GetFileFromPathAsync(string path);

        /// <summary>
        /// Gets folder from path without looping through the whole tree.
        /// </summary>
        /// <param name="path">Path to folder.</param>
        /// <returns>Folder from path, null if not found.</returns>
        Task<IFolder> GetFolderFromPathAsync(string path);

        /// <summary>
        /// Fetch all the immediate item (files and folders) within folder.
        /// </summary>
        /// <param name="prefetch">Specifies how data should be prefetched.</param>
        /// <param name="depth">Specifies if subfolders' contents should be included in the enumeration.</param>
        /// <returns>List of immediate items.</returns>
        Task<ICollection<IItem>> GetItemsAsync(PropertyPrefetchOptions prefetch = PropertyPrefetchOptions.None, FolderDepth depth = FolderDepth.Shallow);

        /// <summary>
        /// Start folder watcher
        /// </summary>
        Task StartFolderWatcherAsync();

        /// <summary>
        /// Stop folder watcher
        /// </summary>
        void StopFolderWatcher();
    }
}
