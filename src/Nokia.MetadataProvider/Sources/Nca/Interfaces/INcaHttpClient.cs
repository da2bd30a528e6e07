/*
 * Declares a blocking client whose GET, POST, DELETE and PUT calls each return a string, with a
 * readable and writable TimeoutMS.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    using System.Collections.Generic;

    internal interface INcaHttpClient
    {
        int TimeoutMS
        {
            get;
            set;
        }

        string RequestGet(string uri, string requestParams);

        /// <summary>
        /// Overload that also passes the given custom headers.
        /// </summary>
        string RequestGet(string uri, string requestParams, Dictionary<string, string> customHeaders);

        string RequestPost(string post_request, string content, Dictionary<string, string> customHeaders);

        string RequestDelete(string deleteRequest);

        string RequestPut(string copyRequest, string content);
    }
}
