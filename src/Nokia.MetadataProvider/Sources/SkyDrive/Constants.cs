namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Ends with a slash, so an item id can be appended directly to form a full URL.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The Live REST API that SkyDrive is reached through.
        /// </summary>
        public const string SKYDRIVE_API_URL = "https://apis.live.net/v5.0/";
    }
}
