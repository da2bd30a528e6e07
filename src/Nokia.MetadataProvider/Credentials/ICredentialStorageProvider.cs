/*
 * Saves, retrieves and deletes a Credential kept under a resource string key.
 */
namespace Nokia.MetadataProvider.Credentials
{
    internal interface ICredentialStorageProvider
    {
        void Save(string resource, Credential credential);
        Credential Retrieve(string resource);
        void Delete(string resource);
    }
}
