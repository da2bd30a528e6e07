/*
 * Holds an OAuth token, its secret and refresh value, its creation time and its reported lifetime.
 */
using System;
using System.ComponentModel;

namespace Nokia.MetadataProvider.Web.WebAuthentication
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OAuthToken
    {
        public OAuthToken()
        {
            // Defaults to construction time in UTC, so expiry can be reckoned from Created plus
            // ExpiresIn.
            Created = DateTime.UtcNow;
        }

        public string Token { get; set; }
        public string Secret { get; set; }
        public string Refresh { get; set; }
        public DateTime Created { get; set; }
        public int ExpiresIn { get; set; }
    }
}
