/*
 * Describes one outgoing web service call: its URL, its segment, parameter and header
 * dictionaries, the keys, a signing mode with an OAuth token, and a callback URI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Web.WebService
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebServiceRequest
    {
        string RequestUrl { get; set; }

        IDictionary<string, string> UrlSegments { get; set; }
        IDictionary<string, string> Parameters { get; set; }
        IDictionary<string, string> Headers { get; set; }

        string ApiKey { get; set; }

        string SecretKey { get; set; }

        /// <summary>
        /// Selects None, OAuth 1.0a or OAuth 2.0 signing from SignRequestType.
        /// </summary>
        SignRequestType SignRequest { get; set; }

        OAuthToken OAuthToken { get; set; }

        Uri CallbackUri { get; set; }

        void PopulateParameters();
    }
}
