namespace Nokia.MetadataProvider.Credentials
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Windows.Security.Credentials;

    /// <summary>
    /// Credential Vault implementation.
    /// </summary>
    internal class CredentialsVault : ICredentialStorageProvider
    {
        /// <summary>
        /// Native credentials storage.
        /// </summary>
        private PasswordVault _vault = new PasswordVault();

        /// <summary>
        /// Token separator character.
        /// </summary>
        private readonly char _tokenSeparator = (char)30; // Record separator

        /// <summary>
        /// Initializes new instance of a CredentialsVault.
        /// </summary>
        public CredentialsVault()
        {
            
        }

        /// <summary>
        /// Save the credential in the credential storage.
        /// </summary>
        /// <param name="resource">
        /// Resource the credential is for.
        /// </param>
        /// <param name="credential">
        /// Credential to save.
        /// </param>
        public void Save(string resource, Credential credential)
        {
            StringBuilder tokens = new StringBuilder();
            // A null or empty token list is stored as an empty password.
            if ((null != credential.Tokens) &&  (0 < credential.Tokens.Count))
            {
                foreach (string token in credential.Tokens)
                {
                    tokens.Append(token);
                    tokens.Append(_tokenSeparator);
                }

                // Drops the trailing separator. Count is above zero here, so Length is at least
                // one.
                tokens.Remove(tokens.Length - 1, 1);
            }

            PasswordCredential passwordCredential = new PasswordCredential(resource, credential.UserName, tokens.ToString());
            _vault.Add(passwordCredential);
        }

        /// <summary>
        /// Retrieves credentials from the credential storage.
        /// </summary>
        /// <param name="resource">
        /// Resource to retrieve credentials for.
        /// </param>
        /// <returns>
        /// Credential object if found, otherwise null.
        /// </returns>
        public Credential Retrieve(string resource)
        {
            // RetrieveAll returns credentials without their passwords, which is why
            // RetrievePassword is called before Password is read.
            IReadOnlyList<PasswordCredential> savedCredentials = _vault.RetrieveAll();

            // Resource match is exact and case-sensitive. Only the first match is used, whatever
            // its user name.
            PasswordCredential credential = savedCredentials.FirstOrDefault(c => c.Resource == resource);

            if (null != credential)
            {
                credential.RetrievePassword();
                // A stored empty password splits into one empty string, so an empty token list
                // comes back as a single empty token.
                string[] tokenArray = credential.Password.Split(_tokenSeparator);
                
                return new Credential()
                {
                    UserName = credential.UserName,
                    Tokens = new List<string>(tokenArray)
                };
            }

            return null;
        }

        /// <summary>
        /// Delete the specified resource and any related credential from the storage.
        /// </summary>
        /// <param name="resource">
        /// Resource to delete from the credentials storage.
        /// </param>
        public void Delete(string resource)
        {
            IReadOnlyList<PasswordCredential> savedCredentials = _vault.RetrieveAll();

            // Only the first entry with this resource is removed. Any others stay in the vault.
            PasswordCredential credential = savedCredentials.FirstOrDefault(c => c.Resource == resource);
            if (null != credential)
            {
                _vault.Remove(credential);
            }
        }
    }
}
