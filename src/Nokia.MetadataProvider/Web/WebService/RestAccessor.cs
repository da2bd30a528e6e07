/*
 * Sends HTTP GET, POST and DELETE calls described by an IWebServiceRequest and turns each reply
 * into a WebServiceResponse whose Content is deserialized by the base class's ObjectSerializer.
 * Each call opens its own HttpClient with a 10-second timeout, builds the target through
 * CreateUri, copies the request headers onto the client, then passes the reply to
 * CreateResponseAsync before the reply is disposed. CreateUri first rewrites request.RequestUrl in
 * place through ServicesUrl. It then either signs the URL with OAuth 1.0a HMAC-SHA1, which also
 * adds oauth_* entries to request.Parameters, or builds a plain URL from UrlSegments and
 * Parameters. POST sends the built query string as a form body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Web.WebSerialization;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace Nokia.MetadataProvider.Web.WebService
{
    internal class RestAccessor : WebServiceAccessor
    {
        public RestAccessor(IObjectSerializer objectSerializer)
            : base(objectSerializer)
        {
        }

        public override async Task<IWebServiceResponse<T>> GetAsync<T>(IWebServiceRequest request)
        {
            // A fresh client per call means headers added by AddHeaders never carry over into
            // another request.
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(10);
                var uri = CreateUri(request);
                AddHeaders(client, request);

                HttpResponseMessage response = null;
                // Any exception from sending, including the timeout, is swallowed here, so
                // GetAsync yields null instead of throwing; PostAsync and DeleteAsync have no such
                // catch and let exceptions propagate.
                try
                {
                    response = await client.GetAsync(uri);
                }
                catch (Exception)
                {
                }

                if (response != null)
                {
                    // The response is disposed only after CreateResponseAsync has finished reading
                    // its body.
                    using (response)
                    {
                        return await CreateResponseAsync<T>(response);
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public override async Task<IWebServiceResponse<T>> PostAsync<T>(IWebServiceRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(10);
                // Passing "POST" matters only for OAuth 1.0a, where the method is the first part
                // of the signature base string.
                var uri = CreateUri(request, "POST");
                // The built query moves into the form body: for a URI ending in "/p?a=1&b=2" the
                // POST goes to the part before "?a=1&b=2" and sends "a=1&b=2".
                string baseUrl = string.IsNullOrEmpty(uri.Query) ? uri.AbsoluteUri : uri.AbsoluteUri.Replace(uri.Query, string.Empty);
                string parameter = uri.Query.Replace("?", string.Empty);
                var content = new StringContent(parameter, Encoding.UTF8, "application/x-www-form-urlencoded");

                AddHeaders(client, request);
                var response = await client.PostAsync(baseUrl, content);

                using (response)
                {
                    return await CreateResponseAsync<T>(response);
                }
            }
        }

        public override async Task<IWebServiceResponse<T>> DeleteAsync<T>(IWebServiceRequest request)
        {
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(10);
                var uri = CreateUri(request, "DELETE");
                AddHeaders(client, request);

                var response = await client.DeleteAsync(uri);
                using (response)
                {
                    return await CreateResponseAsync<T>(response);
                }
            }
        }

        /// <summary>
        /// Overwrites request.RequestUrl with the ServicesUrl result before choosing the signing
        /// mode, so every call changes the caller's request object.
        /// </summary>
        private Uri CreateUri(IWebServiceRequest request, string method = "GET")
        {
            request.RequestUrl = ServicesUrl(request.RequestUrl);
            switch (request.SignRequest)
            {
                case SignRequestType.OAuth10a:
                    return CreateOAuth10aSignedUri(request, method);

                case SignRequestType.OAuth20:
                    throw new NotImplementedException();

                // None and any unlisted value fall through to the unsigned URL.
                case SignRequestType.None:
                default:
                    return CreateUnsignedUri(request);
            }
        }

        /// <summary>
        /// Builds the OAuth 1.0a URL: a parameter string, the signature base "METHOD&amp;escaped
        /// url&amp;escaped parameters", an HMAC-SHA1 over that base, and the Base64 signature
        /// appended as oauth_signature. Parameters are joined in the order request.Parameters
        /// enumerates them, with keys unescaped and values escaped once; the whole parameter string
        /// is escaped again inside the base string.
        /// </summary>
        private Uri CreateOAuth10aSignedUri(IWebServiceRequest request, string method)
        {
            AddOAuthParameters(request);

            // Concatenate together params to set signature base string.
            var keyBuilder = new StringBuilder();
            foreach (var parameter in request.Parameters)
            {
                keyBuilder.Append(parameter.Key);
                keyBuilder.Append("=");
                keyBuilder.Append(Uri.EscapeDataString(parameter.Value));
                keyBuilder.Append("&");
            }
            // AddOAuthParameters always adds at least five entries, so there is always a trailing
            // "&" to drop.
            keyBuilder.Remove(keyBuilder.Length - 1, 1);

            var signatureBaseStringBuilder = new StringBuilder();
            signatureBaseStringBuilder.Append(method + "&");
            signatureBaseStringBuilder.Append(Uri.EscapeDataString(request.RequestUrl));
            signatureBaseStringBuilder.Append("&");
            signatureBaseStringBuilder.Append(Uri.EscapeDataString(keyBuilder.ToString()));

            var algor = MacAlgorithmProvider.OpenAlgorithm("HMAC_SHA1");
            // The signing key is "SecretKey&TokenSecret"; with no token it ends in a bare "&",
            // e.g. "abc&".
            var hasherKeyBuilder = new StringBuilder();
            hasherKeyBuilder.Append(request.SecretKey);
            hasherKeyBuilder.Append("&");

            if (request.OAuthToken != null)
            {
                hasherKeyBuilder.Append(request.OAuthToken.Secret);
            }

            IBuffer keyBuffer = CryptographicBuffer.ConvertStringToBinary(hasherKeyBuilder.ToString(), BinaryStringEncoding.Utf8);
            CryptographicKey hmacKey = algor.CreateKey(keyBuffer);

            IBuffer buffContent = CryptographicBuffer.ConvertStringToBinary(signatureBaseStringBuilder.ToString(), BinaryStringEncoding.Utf8);
            IBuffer buffHmac = CryptographicEngine.Sign(hmacKey, buffContent);
            string signatureString = CryptographicBuffer.EncodeToBase64String(buffHmac);

            // UrlSegments are not substituted here; the URL is the rewritten RequestUrl plus the
            // exact parameter string that was signed.
            var urlBuilder = new StringBuilder(request.RequestUrl);
            urlBuilder.Append("?");
            urlBuilder.Append(keyBuilder.ToString());
            urlBuilder.Append("&oauth_signature=");
            urlBuilder.Append(Uri.EscapeDataString(signatureString));

            return new Uri(urlBuilder.ToString());
        }

        /// <summary>
        /// Adds the OAuth fields that are both signed and sent. The timestamp is whole seconds
        /// since the Unix epoch in UTC, formatted without culture. The nonce is a random number
        /// reduced modulo 1337, followed by the current tick count.
        /// </summary>
        private void AddOAuthParameters(IWebServiceRequest request)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            string timestamp = ((long)(DateTime.UtcNow - epoch).TotalSeconds).ToString(NumberFormatInfo.InvariantInfo);
            var nonceRandomString = string.Format("{0}{1}", CryptographicBuffer.GenerateRandomNumber() % 1337, DateTime.UtcNow.Ticks.ToString());

            request.Parameters.Add("oauth_nonce", nonceRandomString);
            request.Parameters.Add("oauth_timestamp", timestamp);
            request.Parameters.Add("oauth_consumer_key", request.ApiKey);
            request.Parameters.Add("oauth_signature_method", "HMAC-SHA1");
            request.Parameters.Add("oauth_version", "1.0");

            // Optional fields: oauth_callback only when CallbackUri is set, oauth_token only when
            // the token string is not null or whitespace.
            if (request.CallbackUri != null)
            {
                request.Parameters.Add("oauth_callback", request.CallbackUri.ToString());
            }

            if (request.OAuthToken != null && !string.IsNullOrWhiteSpace(request.OAuthToken.Token))
            {
                request.Parameters.Add("oauth_token", request.OAuthToken.Token);
            }
        }

        /// <summary>
        /// Reads the whole body as text, deserializes it to T through the shared ObjectSerializer,
        /// and copies status, reason, headers, request text and HTTP version into a new
        /// WebServiceResponse. The body is deserialized whatever the status code.
        /// </summary>
        private async Task<IWebServiceResponse<T>> CreateResponseAsync<T>(HttpResponseMessage response) where T : class
        {
            var content = await response.Content.ReadAsStringAsync();
            T resultValue = await this.ObjectSerializer.DeserializeAsync<T>(content);

            return new WebServiceResponse<T>
            {
                Headers = response.Headers.ToString(),
                Content = resultValue,
                IsSuccessStatusCode = response.IsSuccessStatusCode,
                StatusCode = (Int32)response.StatusCode,
                ReasonPhrase = response.ReasonPhrase,
                RequestMessage = response.RequestMessage.ToString(),
                Version = response.Version
            };
        }

        /// <summary>
        /// The URL with its scheme, host and port replaced by METADATAPROVIDER_SERVICES_URL where that is set.
        /// </summary>
        private static string ServicesUrl(string url)
        {
            string services = Environment.GetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL");
            if (string.IsNullOrEmpty(services))
            {
                return url;
            }
            int path = url.IndexOf('/', url.IndexOf("://") + 3);
            return services.TrimEnd('/') + (path < 0 ? "/" : url.Substring(path));
        }

        /// <summary>
        /// UriBuilder.Query returns any existing query with its leading "?", and assigning Query
        /// puts a "?" in front again, which is why CreateQueryString strips it.
        /// </summary>
        private Uri CreateUnsignedUri(IWebServiceRequest request)
        {
            var uriBuilder = new UriBuilder(this.CreatePathString(request));
            uriBuilder.Query = this.CreateQueryString(uriBuilder.Query, request);
            return uriBuilder.Uri;
        }

        private string CreatePathString(IWebServiceRequest request)
        {
            var pathBuilder = new StringBuilder(request.RequestUrl);
            if (request.UrlSegments != null && request.UrlSegments.Count > 0)
            {
                foreach (KeyValuePair<string, string> urlSegment in request.UrlSegments)
                {
                    // "{{{0}}}" produces a brace-wrapped key, so segment "id" = "42" turns
                    // "users/{id}/photos" into "users/42/photos"; values are inserted unescaped.
                    string token = string.Format("{{{0}}}", urlSegment.Key);
                    pathBuilder = pathBuilder.Replace(token, urlSegment.Value);
                }
            }

            return pathBuilder.ToString();
        }

        private string CreateQueryString(string currentQuery, IWebServiceRequest request)
        {
            var queryBuilder = new StringBuilder(currentQuery);
            if (request.Parameters != null && request.Parameters.Count > 0)
            {
                // Existing query text such as "?a=1" gets a "&" before the new pairs are appended.
                if (queryBuilder.Length != 0)
                {
                    queryBuilder.Append('&');
                }

                foreach (var parameter in request.Parameters)
                {
                    // Null values are sent as an empty value ("key="); keys are not escaped.
                    queryBuilder.Append(string.Format("{0}={1}&", parameter.Key, Uri.EscapeDataString(parameter.Value ?? string.Empty)));
                }
                // Drops the trailing "&" left by the loop.
                queryBuilder.Remove(queryBuilder.Length - 1, 1);
            }

            // Removes the "?" that came from UriBuilder.Query so that assigning the result does
            // not produce "??".
            if ((queryBuilder.Length > 0) && (queryBuilder[0] == '?'))
            {
                queryBuilder.Remove(0, 1);
            }

            return queryBuilder.ToString();
        }

        private void AddHeaders(HttpClient client, IWebServiceRequest request)
        {
            foreach (var header in request.Headers)
            {
                // DefaultRequestHeaders.Add validates header names and rejects content headers
                // such as Content-Type, which makes the whole call throw.
                client.DefaultRequestHeaders.Add(header.Key, header.Value);
            }
        }
    }

    /// <summary>
    /// Plain data holder filled once by CreateResponseAsync; Headers and RequestMessage hold the
    /// text forms of the response headers and request, not live objects.
    /// </summary>
    internal class WebServiceResponse<T> : IWebServiceResponse<T>
    {
        // Interface Implementation

        public string Headers { get; set; }
        public T Content { get; set; }
        public bool IsSuccessStatusCode { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string RequestMessage { get; set; }
        public Version Version { get; set; }
    }
}
