namespace Nokia.MetadataProvider
{
    /// <summary>
    /// Class for storing and retriving credentials related to sources.
    /// </summary>
    public class SourceCredentials
    {
        /// <summary>
        /// Gets or sets the API key for the data source.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the application ID for the specific source.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the application secret for the specific source.
        /// </summary>
        public string AppSecret { get; set; }

        /// <summary>
        /// Gets or sets the user name for the specific source.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Initializes new instance of a SourceCredentials object.
        /// </summary>
        public SourceCredentials()
        {
        }
    }
}
