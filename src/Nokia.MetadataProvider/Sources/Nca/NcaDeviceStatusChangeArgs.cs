/*
 * Plain settable data carrier for a device status change: a connected flag plus name, status,
 * pairing status and operation strings.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    public class NcaDeviceStatusChangeArgs
    {
        public bool IsConnected { set; get; }
        public string DeviceName { set; get; }
        public string Status { set; get; }
        public string PairingStatus { set; get; }
        public string Operation { set; get; }
    }
}
