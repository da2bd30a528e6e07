/*
 * Abstract base of the web service accessors: it checks the injected serializer for null and
 * stores it, and leaves GET, POST and DELETE to subclasses, each returning a typed reply for a
 * reference type T.
 */
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebSerialization;

namespace Nokia.MetadataProvider.Web.WebService
{
    /// <summary>
    /// Base of the web service accessors: the serializer that turns their replies into objects.
    /// </summary>
    internal abstract class WebServiceAccessor : IWebServiceAccessor
    {
        protected WebServiceAccessor(IObjectSerializer objectSerializer)
        {
            Ensure.IsNotNull("objectSerializer", objectSerializer);

            ObjectSerializer = objectSerializer;
        }

        /// <summary>
        /// Set only in the constructor, after the null check.
        /// </summary>
        protected IObjectSerializer ObjectSerializer { get; private set; }

        public abstract Task<IWebServiceResponse<T>> GetAsync<T>(IWebServiceRequest request) where T : class;

        public abstract Task<IWebServiceResponse<T>> PostAsync<T>(IWebServiceRequest request) where T : class;

        public abstract Task<IWebServiceResponse<T>> DeleteAsync<T>(IWebServiceRequest request) where T : class;
    }
}
