/*
 * Data carrier for a proximity peer: user, local device id and port, tablet name and color, and
 * peer type. Only code in this assembly can set it.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    public class ProximityArgs
    {
        public string UserName { get; internal set; }

        public string LocalDeviceID { get; internal set; }

        public string LocalPort { get; internal set; }

        public string TabletName { get; internal set; }

        public string TabletColor { get; internal set; }

        public string PeerDeviceType { get; internal set; }
    }
}
