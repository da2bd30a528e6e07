using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;
using Nokia.MetadataProvider.Web.WebService;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents an abstract base request for a Flickr API.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public abstract class FlickrWebRequest : WebServiceRequest
    {
        /// <summary>
        /// Passed to the base constructor, which rejects a null or blank url. All Flickr methods
        /// share this endpoint and are told apart only by the "method" parameter.
        /// </summary>
        private const string RequestedUrl = "http://api.flickr.com/services/rest/";

        /// <summary>
        /// Gets or sets the Flickr API method.
        /// <remarks>
        /// http://www.flickr.com/services/api/ hosts a method reference 
        /// containing parameters, communication structures, and error codes.
        /// </remarks>
        /// </summary>
        public string MethodName { get; private set; }

        /// <summary>
        /// Called last by PopulateParameters, after "method" and possibly "api_key" are added.
        /// Adding either name again here would make Parameters.Add throw.
        /// </summary>
        public abstract void OnPopulateParameters(IDictionary<string, string> parameters);

        /// <summary>
        /// Initializes the new instance of the FlickrWebRequest class.
        /// </summary>
        /// <param name="methodName">Flickr method name.</param>
        /// <param name="oauthToken">OAuthToken for authenticated requests.</param>        
        public FlickrWebRequest(string methodName, OAuthToken oauthToken = null)
            : base(RequestedUrl)
        {
            // Checked before anything is stored, so a blank method name is rejected rather than
            // sent.
            Ensure.IsNotNullOrWhiteSpace("methodName", methodName);
            MethodName = methodName;

            // With no token, SignRequest keeps the None set by the base constructor, and
            // PopulateParameters then adds api_key instead.
            if (oauthToken != null)
            {
                SignRequest = SignRequestType.OAuth10a;
                OAuthToken = oauthToken;
            }
        }

        /// <summary>
        /// Appends the parameters with a custom key-value name.
        /// </summary>
        public override void PopulateParameters()
        {
            // Cleared first because Add throws on a duplicate key. Without this, calling
            // PopulateParameters twice on the same request would fail.
            Parameters.Clear();
            AddParameter("method", MethodName);

            // The key goes into the parameters only for unsigned requests. A null ApiKey is
            // skipped by AddParameter, so no api_key is sent.
            if (SignRequest == SignRequestType.None)
                AddParameter("api_key", ApiKey);

            OnPopulateParameters(Parameters);
        }

        /// <summary>
        /// Appends the parameters with a custom key-value name.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter type.</param>
        protected void AddParameter<T>(string name, T value)
        {
            // Skips default(T): null for strings, 0 for int, false for bool. So
            // AddParameter("page", 0) sends nothing, while an empty string is still sent.
            if (!Object.Equals(value, default(T)))
            {
                // Throws if the name is already in Parameters; each name may be added once per
                // PopulateParameters call.
                Parameters.Add(name, value.ToString());
            }
        }
    }
}
