using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Web.WebService
{
    /// <summary>
    /// Represents a default implementation of the IWebServiceRequest interface
    /// including all base members.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public class WebServiceRequest : IWebServiceRequest
    {
        #region Additional Properties and Methods.
        /// <summary>
        /// Gets or sets RequestUrl.
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// Gets or sets UrlSegments dictionary.
        /// </summary>
        public IDictionary<string, string> UrlSegments { get; set; }

        /// <summary>
        /// Gets or sets Parameters dictionary.
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }

        /// <summary>
        /// Gets or sets Headers dictionary.
        /// </summary>
        public IDictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Gets or sets application API key.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets application secret key.
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// Gets or sets SignRequest type as none for the request.
        /// </summary>
        public SignRequestType SignRequest { get; set; }

        /// <summary>
        /// Gets or sets request OAuth token.
        /// </summary>
        public OAuthToken OAuthToken { get; set; }

        /// <summary>
        /// Gets or sets return Uri, which will be used after consent from resource server.
        /// </summary>
        public Uri CallbackUri { get; set; }
        #endregion

        #region Constant and Creation
        /// <summary>
        /// Initializes a new instance of the WebServiceRequest class.
        /// </summary>
        public WebServiceRequest()
        {
            // Unsigned by default; FlickrWebRequest switches to OAuth10a only when given a token.
            SignRequest = SignRequestType.None;
            UrlSegments = new Dictionary<string, string>();
            // Sorted, so parameters enumerate in key order, e.g. "api_key" before "method" before
            // "user_id", whatever order they were added in. UrlSegments and Headers use plain
            // dictionaries with no order guarantee.
            Parameters = new SortedDictionary<string, string>();
            Headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the WebServiceRequest class.
        /// </summary>
        /// <param name="requestUrl">The web request url.</param>
        public WebServiceRequest(string requestUrl) : this()
        {
            // Validated before assignment, so a request built through this constructor never has a
            // blank RequestUrl. The parameterless constructor leaves RequestUrl null.
            Ensure.IsNotNullOrWhiteSpace("requestUrl", requestUrl);
            RequestUrl = requestUrl;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Populates the parameters with their current values.
        /// </summary>
        /// <remarks>
        /// This method should be overridden if new parameters need to be 
        /// added before issuing a request.
        /// </remarks>
        public virtual void PopulateParameters()
        {
        }
        #endregion
    }
}
