namespace Nokia.MetadataProvider.Credentials
{
    using System.Collections.Generic;

    /// <summary>
    /// Temporary storaeg for credentials.
    /// </summary>
    internal class Credential
    {
        /// <summary>
        /// Gets or sets the UserName for the source.
        /// </summary>
        public string UserName { get; set; }
        
        /// <summary>
        /// Gets or sets the list of tokens to use in remote source access.
        /// </summary>
        public IList<string> Tokens { get; set; }

        /// <summary>
        /// Initializes new instance of a Credential.
        /// </summary>
        public Credential()
        {
            // Tokens starts as an empty list, so callers can add to it directly. The setter still
            // allows null, and Save treats null the same as empty.
            Tokens = new List<string>();
        }
    }
}
