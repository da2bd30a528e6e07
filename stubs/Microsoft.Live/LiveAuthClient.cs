// Replacement of the Live SDK's sign-in (Microsoft.Live: LiveAuthClient, LiveLoginResult, LiveConnectSession):
// a plain stand-in that signs in with OAuth 2.0's implicit grant through WebAuthenticationBroker (the authorize page
// of https://login.live.com) and remembers the session in the app's local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Security.Authentication.Web;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected,
    }

    public sealed class LiveConnectSession
    {
        internal LiveConnectSession(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }

    public sealed class LiveLoginResult
    {
        internal LiveLoginResult(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSessionStatus Status { get; }

        public LiveConnectSession Session { get; }
    }

    public sealed class LiveAuthClient
    {
        private const string AuthorizeUrl = "https://login.live.com/oauth20_authorize.srf";
        private const string RedirectUrl = "https://login.live.com/oauth20_desktop.srf";
        private const string ClientId = "Backend";

        private static readonly string SessionFile = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "live_session");

        /// <summary>Signs in silently, with the remembered session.</summary>
        public Task<LiveLoginResult> InitializeAsync(IEnumerable<string> scopes)
        {
            string token = File.Exists(SessionFile) ? File.ReadAllText(SessionFile).Trim() : string.Empty;
            // Any remembered token counts as Connected, whatever scopes are asked and however old
            // it is, while the Live SDK signs in silently only for scopes the user has already
            // consented to.
            return Task.FromResult(token.Length > 0
                ? new LiveLoginResult(LiveConnectSessionStatus.Connected, new LiveConnectSession(token))
                : new LiveLoginResult(LiveConnectSessionStatus.Unknown, null));
        }

        /// <summary>Signs in with the sign-in page, unless a session is remembered.</summary>
        public async Task<LiveLoginResult> LoginAsync(IEnumerable<string> scopes)
        {
            LiveLoginResult remembered = await InitializeAsync(scopes);
            if (remembered.Status == LiveConnectSessionStatus.Connected)
            {
                return remembered;
            }
            var start = new Uri(AuthorizeUrl + "?client_id=" + ClientId + "&response_type=token"
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes)) + "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl));
            WebAuthenticationResult result = await WebAuthenticationBroker.AuthenticateAsync(WebAuthenticationOptions.None, start, new Uri(RedirectUrl));
            string token = result.ResponseStatus == WebAuthenticationStatus.Success ? FragmentValue(result.ResponseData, "access_token") : null;
            if (string.IsNullOrEmpty(token))
            {
                // A cancelled or failed sign-in page gives NotConnected here, where the Live SDK's
                // LoginAsync throws LiveAuthException.
                return new LiveLoginResult(LiveConnectSessionStatus.NotConnected, null);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SessionFile));
            File.WriteAllText(SessionFile, token);
            return new LiveLoginResult(LiveConnectSessionStatus.Connected, new LiveConnectSession(token));
        }

        /// <summary>Forgets the remembered session.</summary>
        public void Logout()
        {
            File.Delete(SessionFile);
        }

        private static string FragmentValue(string url, string name)
        {
            int hash = url.IndexOf('#');
            return url.Substring(hash + 1).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && p[0] == name)
                .Select(p => Uri.UnescapeDataString(p[1]))
                .FirstOrDefault();
        }
    }
}
