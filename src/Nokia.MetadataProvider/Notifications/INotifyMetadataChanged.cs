namespace Nokia.MetadataProvider.Notifications
{
    using System;
    using System.Collections.Generic;

    using System.Threading.Tasks;
    using Nokia.MetadataProvider.Common;

    public enum ChangeType
    {
        Added,
        Deleted,
        Modified
    }

    /// <summary>
    /// Interface that inform of notifications about changes in all medias in all sources
    /// </summary>
    public interface INotifyMetadataChanged
    {
        /// <summary>
        /// Changes arrive as one batch, so a handler may receive several items per event.
        /// </summary>
        event EventHandler<EventArgs<IEnumerable<MetadataChanges>>> MetadataChanged;
        event EventHandler FetchDirectoryStarted;
        event EventHandler FetchDirectoryCompleted;

        /// <summary>
        /// Interface members are public, so code outside the implementer can raise these
        /// notifications.
        /// </summary>
        void OnMetadataChanged(IEnumerable<MetadataChanges> changes);        
        void OnFetchDirectoryStarted();
        void OnFetchDirectoryCompleted();

        bool IsChecking { get; }

        /// <summary>
        /// Starts detecting if a change has happened in the source
        /// </summary>
        Task StartChecking();

        /// <summary>
        /// Stops detecting if a change has hapened in the source
        /// </summary>
        void StopChecking();
    }
}
