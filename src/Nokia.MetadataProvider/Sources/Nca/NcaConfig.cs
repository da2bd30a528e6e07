/*
 * Fixed settings for talking to the local endpoint: base URI and port, peer identity strings,
 * range and timeout sizes, plus one peer app ID that can be set at runtime.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    internal static class NcaConfig {
        /// <summary>
        /// NcaHttpRequest prefixes every route with this; the trailing '/' is required because
        /// routes are appended directly.
        /// </summary>
        public const string HttpLocalhostUri = "http://localhost:9000/";

        public const string LocalPort = "9000";

        public const string PeerAppId = "{00000000-0000-0000-0000-000000000000}";

        public const string PeerDeviceType = "WindowsPhone";

        public const int RangeThreshold = 10;

        public const int RequestTimeoutSeconds = 30;

        public const string TabletName = "Nokia Studio";

        public const string UserName = "anonymous";

        public static string PEER_APP_ID { get; set; }
    }
}
