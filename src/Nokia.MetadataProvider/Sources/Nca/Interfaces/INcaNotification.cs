using System;
using Nokia.MetadataProvider.Common;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Implement this to get NCA peer status change event
    /// The event args will be passed to the event handler.
    /// </summary>
    public interface INcaNotification
    {
        /// <summary>
        /// Occurs when nca service is started.
        /// </summary>
        event EventHandler<EventArgs<ProximityArgs>> OnNcaServiceStarted;

        /// <summary>
        /// Occurs when nca service is stopped.
        /// </summary>
        event EventHandler OnNcaServiceStopped;

        /// <summary>
        /// Occurs when nca device status is change.
        /// such as online, offline.
        /// </summary>
        event EventHandler<EventArgs<NcaDeviceStatusChangeArgs>> OnNcaDeviceStatusChangeEvent;
    }
}
