using System.Runtime.Serialization;
using Windows.Security.Authentication.Web;

namespace Nokia.MetadataProvider.Sources.Facebook
{
    /// <summary>
    /// The result of the login dialog, and of parsing its callback URL.
    /// </summary>
    public class FacebookWebAuthenticationResult
    {
        /// <summary>
        /// Filled by AuthenticateAsync together with ResponseStatus. IsSuccess and AccessToken are
        /// filled only by ParseOAuthCallbackUrl.
        /// </summary>
        public string ResponseData { get; set; }

        public WebAuthenticationStatus ResponseStatus { get; set; }

        public bool IsSuccess { get; set; }

        public string AccessToken { get; set; }
    }

    /// <summary>
    /// The Graph API's reply to a token exchange.
    /// </summary>
    [DataContract]
    public class FacebookAccessToken
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Seconds as a JSON number. A reply without it leaves 0.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public long ExpiresIn { get; set; }
    }

    /// <summary>
    /// A Graph API user.
    /// </summary>
    [DataContract]
    public class FacebookAuthor
    {
        /// <summary>
        /// Becomes the source's ID and the SourceID stamped on every media item.
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
