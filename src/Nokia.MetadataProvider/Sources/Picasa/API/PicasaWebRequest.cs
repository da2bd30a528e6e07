/*
 * Base for Picasa web service requests. An optional OAuth token turns off request signing and is
 * sent as the access_token parameter. PopulateParameters clears the parameters, adds the token,
 * then calls the subclass hook OnPopulateParameters to add the rest.
 */
namespace Nokia.MetadataProvider.Sources.Picasa.API
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Nokia.MetadataProvider.Web.WebService;
    using Nokia.MetadataProvider.Web.WebAuthentication;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class PicasaWebRequest : WebServiceRequest
    {
        public abstract void OnPopulateParameters(IDictionary<string, string> parameters);

        public PicasaWebRequest(string requestUrl, OAuthToken oauthToken = null)
            : base(requestUrl)
        {
            // Without a token, the base class's signing setting is left as it is.
            if (oauthToken != null)
            {
                this.SignRequest = SignRequestType.None;
                this.OAuthToken = oauthToken;
            }
        }

        public override void PopulateParameters()
        {
            // Clearing first lets repeated calls rebuild the set instead of adding the same keys
            // twice.
            this.Parameters.Clear();
            if (this.OAuthToken != null)
            {
                this.AddParameter("access_token", this.OAuthToken.Token);
            }
            this.OnPopulateParameters(this.Parameters);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value", Justification = "Using the value parameter to determine the type T when calling ToString temporary")]       
        protected void AddParameter<T>(string name, T value)
        {
            // Values equal to default(T) are skipped, such as null, 0 or false;
            // AddParameter("max", 0) adds nothing, and null never reaches ToString.
            if (!Object.Equals(value, default(T)))
            {
                this.Parameters.Add(name, value.ToString());
            }
        }
    }
}
