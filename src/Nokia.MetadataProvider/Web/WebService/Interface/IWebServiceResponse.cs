/*
 * Typed response wrapper that exposes Content of type T together with status details, headers as a
 * single string, the request message and the protocol Version.
 */
using System;
using System.ComponentModel;

namespace Nokia.MetadataProvider.Web.WebService
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebServiceResponse<T>
    {
        string Headers { get; }

        T Content { get; }

        bool IsSuccessStatusCode { get; }

        int StatusCode { get; }

        string ReasonPhrase { get; }

        string RequestMessage { get; }

        Version Version { get; }
    }
}
