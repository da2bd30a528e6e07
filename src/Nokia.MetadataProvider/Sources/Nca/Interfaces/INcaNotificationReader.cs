/*
 * Declares start and stop controls plus setters for the detail flag, UUID and username.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    internal interface INcaNotificationReader
    {
        void Start();

        void Stop();

        void SetDetailed(bool detailed);

        void SetUUID(string uuid);

        void SetUsername(string username);
    }
}
