/*
 * Three ObjectSerializer variants, for plain text, JSON and XML replies. Each implements the
 * synchronous OnSerialize and OnDeserialize and wraps their results in completed tasks for the
 * async pair. Because the work runs before Task.FromResult is called, the async methods do it on
 * the caller's thread, and an exception is thrown during the call rather than stored in a returned
 * task.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Nokia.MetadataProvider.Web.WebSerialization
{
    /// <summary>
    /// Passes text through as it is: for replies that are plain text (OAuth token replies).
    /// </summary>
    internal class StringObjectSerializer : ObjectSerializer
    {
        protected override string OnSerialize(object obj)
        {
            // The object's own ToString becomes the text; a null obj throws.
            return obj.ToString();
        }

        protected override Task<string> OnSerializeAsync(object obj)
        {
            return Task.FromResult(OnSerialize(obj));
        }

        protected override T OnDeserialize<T>(string data)
        {
            // Going through object lets the generic cast compile; the cast succeeds only when T is
            // a type a string converts to, such as string or object.
            return (T)(object)data;
        }

        protected override Task<T> OnDeserializeAsync<T>(string data)
        {
            return Task.FromResult(OnDeserialize<T>(data));
        }
    }

    /// <summary>
    /// JSON over <see cref="DataContractJsonSerializer"/>, for [DataContract] types.
    /// </summary>
    internal class JsonObjectSerializer : ObjectSerializer
    {
        protected override string OnSerialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                // The serializer is built for the runtime type, not the declared one, so a derived
                // object writes its own data contract.
                new DataContractJsonSerializer(obj.GetType()).WriteObject(stream, obj);
                // The stream holds UTF-8 bytes, which are decoded back into the returned string.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        protected override Task<string> OnSerializeAsync(object obj)
        {
            return Task.FromResult(OnSerialize(obj));
        }

        protected override T OnDeserialize<T>(string data)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            {
                // A reply that doesn't fit T's data contract makes ReadObject throw.
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        protected override Task<T> OnDeserializeAsync<T>(string data)
        {
            return Task.FromResult(OnDeserialize<T>(data));
        }
    }

    /// <summary>
    /// XML over <see cref="XmlSerializer"/>, for the [Xml*]-attributed types of Flickr's and Picasa's replies.
    /// </summary>
    internal class XmlObjectSerializer : ObjectSerializer
    {
        protected override string OnSerialize(object obj)
        {
            using (var writer = new StringWriter())
            {
                // A new serializer is built on every call, for the object's runtime type.
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        protected override Task<string> OnSerializeAsync(object obj)
        {
            return Task.FromResult(OnSerialize(obj));
        }

        protected override T OnDeserialize<T>(string data)
        {
            using (var reader = new StringReader(data))
            {
                // The root element has to match T's XML mapping, or Deserialize throws
                // InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        protected override Task<T> OnDeserializeAsync<T>(string data)
        {
            return Task.FromResult(OnDeserialize<T>(data));
        }
    }
}
