/*
 * Requests the OAuth user-info endpoint with the given token. The URL has no placeholders, so the
 * constructor only checks the token, and no parameters are added.
 */
using System.Collections.Generic;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Web.WebAuthentication;

namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    internal class PicasaUserInfoRequest : PicasaWebRequest
    {
        private const string OAuthRequestUrl = "https://www.googleapis.com/oauth2/v1/userinfo";

        public PicasaUserInfoRequest(OAuthToken oauthToken)
            : base(OAuthRequestUrl, oauthToken)
        {
            Ensure.IsNotNull("oauthToken", oauthToken);
        }

        public override void OnPopulateParameters(IDictionary<string, string> parameters)
        {
        }
    }
}
