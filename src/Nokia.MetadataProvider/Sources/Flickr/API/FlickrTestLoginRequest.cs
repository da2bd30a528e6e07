using System.Collections.Generic;
using System.ComponentModel;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Flickr.API
{
    /// <summary>
    /// Represents a Flickr API method for the flickr.test.login method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class FlickrTestLoginRequest : FlickrWebRequest
    {
        /// <summary>
        /// Initializes a new instance of the FlickrTestLoginRequest class.
        /// </summary>
        /// <param name="oauthToken">OAuthToken for authenticated requests.</param>
        public FlickrTestLoginRequest(OAuthToken oauthToken) : base("flickr.test.login", oauthToken)
        {
        }

        #region FlickrWebRequest Overrides
        /// <summary>
        /// Adds no parameters. The call only checks the token, and FlickrSource reads the user's id
        /// and name from the response.
        /// </summary>
        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
        }
        #endregion
    }
}
