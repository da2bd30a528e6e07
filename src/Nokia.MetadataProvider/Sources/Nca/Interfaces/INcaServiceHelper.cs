using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using Nokia.MetadataProvider.Common;

using Nokia.MetadataProvider.Utilities.Logging;
using Nokia.MetadataProvider.Notifications;
using System.Threading.Tasks;
namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Operations on the shared NCA service: start and stop, the local device identity, and
    /// per-source media event subscriptions.
    /// </summary>
    internal interface INcaServiceHelper
    {
        string NcaUserName { get; }

        string LocalDeviceUUID { get; }

        void RemoveCurrentDevice(string uuid);

        Task<bool> StartNca();

        void StopNca();

        /// <summary>
        /// Takes the source so events can be routed to it. CancelListenMediaEvents should be given
        /// the same source instance.
        /// </summary>
        void ListenMediaEvents(INcaPeerSource source);

        void CancelListenMediaEvents(INcaPeerSource source);
    }

    /// <summary>
    /// Interface for getting notifications about peer changes
    /// </summary>
    internal delegate Task<List<MetadataChanges>> NotificationHandler(String content, String uuid);

    /// <summary>
    /// Interface for getting notifications about notification connection events
    /// The parameter is true if the connection is established and false if connection was closed.
    /// </summary>
    /// <param name="connected"></param>
    internal delegate void NotificationStateChangeHandler(bool connected);
}
