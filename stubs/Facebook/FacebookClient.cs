// Replacement of the Facebook C# SDK (Facebook: FacebookClient, FacebookOAuthResult): Graph API GETs to
// https://graph.facebook.com/ (or $METADATAPROVIDER_SERVICES_URL) with the access token, whose result's ToString()
// is the reply's JSON; the login and logout dialog URLs; and the parsing of the login dialog's callback URL.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Facebook
{
    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message)
        {
        }
    }

    public sealed class FacebookOAuthResult
    {
        public bool IsSuccess { get { return AccessToken != null; } }

        public string AccessToken { get; internal set; }

        public DateTime Expires { get; internal set; }

        public string Error { get; internal set; }
    }

    public class FacebookClient
    {
        private const string GraphUrl = "https://graph.facebook.com/";
        private const string DialogUrl = "https://www.facebook.com/dialog/oauth";
        private const string LogoutUrl = "https://www.facebook.com/logout.php";
        private static readonly HttpClient http = new HttpClient();

        public string AppId { get; set; }

        public string AppSecret { get; set; }

        public string AccessToken { get; set; }

        /// <summary>GETs the Graph path (with the access token, unless the path has one); an error reply throws.</summary>
        public async Task<object> GetTaskAsync(string path)
        {
            string url = GraphUrl + path.TrimStart('/');
            if (AccessToken != null && !path.Contains("access_token="))
            {
                url += (url.Contains('?') ? "&" : "?") + "access_token=" + Uri.EscapeDataString(AccessToken);
            }
            string services = Environment.GetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL");
            if (!string.IsNullOrEmpty(services))
            {
                url = services.TrimEnd('/') + new Uri(url).PathAndQuery;
            }
            using (HttpResponseMessage response = await http.GetAsync(url))
            {
                string json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    string message = "The Graph request failed: " + (int)response.StatusCode;
                    try
                    {
                        message = JsonDocument.Parse(json).RootElement.GetProperty("error").GetProperty("message").GetString();
                    }
                    catch (Exception)
                    {
                        // no Graph error in the reply
                    }
                    throw new FacebookApiException(message);
                }
                return json;
            }
        }

        /// <summary>The login dialog's URL with the parameters (an object whose properties are the query).</summary>
        public Uri GetLoginUrl(object parameters)
        {
            return new Uri(DialogUrl + Query(parameters));
        }

        /// <summary>The logout page's URL with the parameters (next, access_token).</summary>
        public Uri GetLogoutUrl(object parameters)
        {
            return new Uri(LogoutUrl + Query(parameters));
        }

        /// <summary>The access token (and its expiry) or the error that the login dialog's callback URL carries.</summary>
        public FacebookOAuthResult ParseOAuthCallbackUrl(Uri uri)
        {
            var values = (uri.Fragment.TrimStart('#') + "&" + uri.Query.TrimStart('?')).Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1]));
            string value;
            long seconds;
            return new FacebookOAuthResult
            {
                AccessToken = values.TryGetValue("access_token", out value) ? value : null,
                Expires = values.TryGetValue("expires_in", out value) && long.TryParse(value, out seconds) ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MaxValue,
                Error = values.TryGetValue("error", out value) ? value : null,
            };
        }

        private static string Query(object parameters)
        {
            return "?" + string.Join("&", parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(parameters)) ?? string.Empty)));
        }
    }
}
