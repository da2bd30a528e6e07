/*
 * Three-state peer metadata flag; Unknown is 0 and therefore the default value.
 */
using System.Diagnostics.Contracts;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Utilities.Logging;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;

namespace Nokia.MetadataProvider.Sources.Nca
{
    internal enum NcaPeerMetadataStatus
    {
        Unknown = 0,
        ON = 1,
        OFF = 2
    }
}
