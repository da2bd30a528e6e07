// Stand-in for Windows.Networking (HostName, Connectivity.NetworkInformation.GetHostNames()) and
// Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation, over System.Net and the machine's DMI data.
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Net;

namespace Windows.Networking
{
    public sealed class HostName
    {
        public HostName(string hostName)
        {
            DisplayName = hostName;
        }

        public string DisplayName { get; }
    }
}

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        /// <summary>The machine's name, and its name on the local link (<c>name.local</c>).</summary>
        public static IReadOnlyList<HostName> GetHostNames()
        {
            string name = Dns.GetHostName();
            return new[] { new HostName(name), new HostName(name + ".local") };
        }
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        private const string SkuFile = "/sys/class/dmi/id/product_sku";

        /// <summary>The system's SKU as its firmware names it; empty where it names none.</summary>
        public string SystemSku
        {
            get
            {
                try
                {
                    return File.Exists(SkuFile) ? File.ReadAllText(SkuFile).Trim() : string.Empty;
                }
                catch (global::System.Exception)
                {
                    return string.Empty;
                }
            }
        }
    }
}
