using System.Diagnostics.Contracts;
using Windows.Networking.Proximity;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Sources.Local;
using Nokia.MetadataProvider.Utilities.Notifications;
using Nokia.MetadataProvider.Utilities.Network;
using Nokia.MetadataProvider.Utilities.Logging;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Windows.Networking.Sockets;
using Windows.Networking;
using Windows.Storage.Streams;

namespace Nokia.MetadataProvider.Sources.Nca
{
    internal enum NcaPeerMetadataStatus
    {
        Unknown = 0,
        ON = 1,
        OFF = 2
    }
}
