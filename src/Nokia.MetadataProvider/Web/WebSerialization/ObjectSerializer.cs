/*
 * Template base for serializers: each public IObjectSerializer method calls an abstract On* hook
 * that a subclass implements. Any exception from a hook is rethrown as InvalidDataException, with
 * a message naming the type involved and the original exception kept as the inner exception.
 * Callers of the four methods therefore see one exception type for serialization failures,
 * whatever format the subclass uses.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Web.WebSerialization
{
    internal abstract class ObjectSerializer : IObjectSerializer
    {
        #region Protected members to be implemented in subclass

        protected abstract string OnSerialize(object obj);

        protected abstract Task<string> OnSerializeAsync(object obj);

        protected abstract T OnDeserialize<T>(string data) where T : class;

        protected abstract Task<T> OnDeserializeAsync<T>(string data) where T : class;

        #endregion

        #region IObjectSerializer

        public string Serialize(object obj)
        {
            try
            {
                return OnSerialize(obj);
            }
            catch (Exception ex)
            {
                // The message uses the runtime type of the object passed in, not a declared type.
                throw new InvalidDataException(string.Format("Unable to serialize object of type {0}.", obj.GetType().FullName), ex);
            }
        }

        public async Task<string> SerializeAsync(object obj)
        {
            try
            {
                // Awaiting inside the try makes faults of the returned task pass through the same
                // wrapping as synchronous throws.
                return await OnSerializeAsync(obj);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("Unable to serialize object of type {0}.", obj.GetType().FullName), ex);
            }
        }


        public T Deserialize<T>(string data) where T : class
        {
            try
            {
                return OnDeserialize<T>(data);
            }
            catch (Exception ex)
            {
                // No instance exists yet when deserializing, so the message names the requested
                // type T instead.
                throw new InvalidDataException(string.Format("Unable to deserialize object of type {0}.", typeof(T).FullName), ex);
            }
        }
        
        public async Task<T> DeserializeAsync<T>(string data) where T : class
        {
            try
            {
                return await OnDeserializeAsync<T>(data);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("Unable to deserialize object of type {0}.", typeof(T).FullName), ex);
            }
        }
        
        #endregion
    }
}
