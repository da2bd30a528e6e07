using System.ComponentModel;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Web.WebService
{
    /// <summary>
    /// Provides a set of methods to handle calls to services
    /// and initialize request.
    /// Apis can consume these methods and do necessary request and response transformation.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebServiceAccessor
    {
        /// <summary>
        /// Handles Get request.
        /// </summary>
        Task<IWebServiceResponse<T>> GetAsync<T>(IWebServiceRequest request) where T : class;

        /// <summary>
        /// Handles Post request.
        /// </summary>
        Task<IWebServiceResponse<T>> PostAsync<T>(IWebServiceRequest request) where T : class;

        /// <summary>
        /// Handles Delete request.
        /// </summary>
        Task<IWebServiceResponse<T>> DeleteAsync<T>(IWebServiceRequest request) where T : class;
    }
}
