/*
 * Converts objects to and from strings, synchronously or as tasks; deserialization targets
 * reference types only.
 */
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Web.WebSerialization
{
    internal interface IObjectSerializer
    {
        string Serialize(object obj);

        Task<string> SerializeAsync(object obj);

        T Deserialize<T>(string data) where T : class;

        Task<T> DeserializeAsync<T>(string data) where T : class;
    }
}
