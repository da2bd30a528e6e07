// Stand-in for Windows.Security.Credentials (PasswordVault, PasswordCredential): a file store in the app's local
// folder (LocalApplicationData/Backend/credentials.json).
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Linq;
using global::System.Text.Json;

namespace Windows.Security.Credentials
{
    public sealed class PasswordCredential
    {
        public PasswordCredential(string resource, string userName, string password)
        {
            Resource = resource;
            UserName = userName;
            Password = password;
        }

        public string Resource { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>The password is always held here.</summary>
        public void RetrievePassword()
        {
        }
    }

    public sealed class PasswordVault
    {
        private static readonly object fileLock = new object();
        private static readonly string StoreFile = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "credentials.json");

        /// <summary>Adds the credential, replacing one of the same resource and user.</summary>
        public void Add(PasswordCredential credential)
        {
            lock (fileLock)
            {
                List<PasswordCredential> all = Load().Where(c => c.Resource != credential.Resource || c.UserName != credential.UserName).ToList();
                all.Add(credential);
                Store(all);
            }
        }

        public IReadOnlyList<PasswordCredential> RetrieveAll()
        {
            lock (fileLock)
            {
                // Credentials come back with their passwords filled in, whereas Windows leaves
                // Password empty until RetrievePassword is called, which does nothing in this
                // stub.
                return Load();
            }
        }

        public void Remove(PasswordCredential credential)
        {
            lock (fileLock)
            {
                Store(Load().Where(c => c.Resource != credential.Resource || c.UserName != credential.UserName).ToList());
            }
        }

        private static List<PasswordCredential> Load()
        {
            return File.Exists(StoreFile)
                ? JsonSerializer.Deserialize<List<string[]>>(File.ReadAllText(StoreFile)).Select(c => new PasswordCredential(c[0], c[1], c[2])).ToList()
                : new List<PasswordCredential>();
        }

        private static void Store(List<PasswordCredential> credentials)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
            File.WriteAllText(StoreFile, JsonSerializer.Serialize(credentials.Select(c => new[] { c.Resource, c.UserName, c.Password })));
        }
    }
}
