// Stand-in for Windows.Security.Authentication.Web.WebAuthenticationBroker, a sign-in UI: with no UI, it follows
// the sign-in page's redirects until the callback URI and returns that URL as the response data. Its requests go to
// $METADATAPROVIDER_SERVICES_URL instead of the page's own scheme, host and port where that is set.
using global::System;
using global::System.Net;
using global::System.Net.Http;
using global::System.Threading.Tasks;

namespace Windows.Security.Authentication.Web
{
    public enum WebAuthenticationOptions
    {
        None = 0,
    }

    public enum WebAuthenticationStatus
    {
        Success,
        UserCancel,
        ErrorHttp,
    }

    public sealed class WebAuthenticationResult
    {
        internal WebAuthenticationResult(WebAuthenticationStatus status, string data, uint errorDetail)
        {
            ResponseStatus = status;
            ResponseData = data;
            ResponseErrorDetail = errorDetail;
        }

        public string ResponseData { get; }

        public WebAuthenticationStatus ResponseStatus { get; }

        public uint ResponseErrorDetail { get; }
    }

    public static class WebAuthenticationBroker
    {
        private const int MaxRedirects = 10;

        private static Uri ServicesUri(Uri uri)
        {
            string services = Environment.GetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL");
            return string.IsNullOrEmpty(services) ? uri : new Uri(services.TrimEnd('/') + uri.PathAndQuery);
        }

        /// <summary>The app's own callback URI (in WinRT, ms-app://{package SID}/).</summary>
        public static Uri GetCurrentApplicationCallbackUri()
        {
            return new Uri("ms-app://backend/");
        }

        public static async Task<WebAuthenticationResult> AuthenticateAsync(WebAuthenticationOptions options, Uri requestUri, Uri callbackUri)
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                Uri uri = requestUri;
                for (int i = 0; i < MaxRedirects; i++)
                {
                    if (uri.AbsoluteUri.StartsWith(callbackUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                    {
                        return new WebAuthenticationResult(WebAuthenticationStatus.Success, uri.AbsoluteUri, 0);
                    }
                    using (HttpResponseMessage response = await http.GetAsync(ServicesUri(uri)))
                    {
                        if (response.Headers.Location == null)
                        {
                            // A response without a redirect, even a 200 sign-in page, ends with
                            // ErrorHttp here, where the real broker would show that page to the
                            // user.
                            return new WebAuthenticationResult(WebAuthenticationStatus.ErrorHttp, null, (uint)response.StatusCode);
                        }
                        uri = new Uri(ServicesUri(uri), response.Headers.Location);
                    }
                }
                // Ten redirects without reaching the callback give UserCancel, the status WinRT
                // returns when the user closes the sign-in window.
                return new WebAuthenticationResult(WebAuthenticationStatus.UserCancel, null, 0);
            }
        }
    }
}
