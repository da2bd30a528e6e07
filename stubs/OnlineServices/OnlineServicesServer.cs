// A local stand-in for the online services that the metadata sources call (OneDrive/Live, and the others as they
// join): one HTTP server on 127.0.0.1 serving a folder, whose sub-folders are albums and whose photos and videos are
// the files in them. It issues tokens at sign-in and refuses requests that carry none of its tokens.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace OnlineServices
{
    public sealed class OnlineServicesServer : IDisposable
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".3gp", ".wmv", ".avi" };

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        private readonly ConcurrentDictionary<string, string> apps = new ConcurrentDictionary<string, string>();
        private readonly LiveService live;
        private readonly FlickrService flickr;
        private readonly GoogleService google;
        private readonly FacebookService facebook;

        /// <summary>Serves the folder on the port (0: a free one).</summary>
        public OnlineServicesServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            live = new LiveService(this);
            flickr = new FlickrService(this);
            google = new GoogleService(this);
            facebook = new FacebookService(this);
        }

        public string BaseUrl { get; }

        internal string Folder { get; }

        /// <summary>The paths and queries requested so far, oldest first.</summary>
        public IReadOnlyCollection<string> Requests => requests;

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>Registers an app (OAuth consumer): its key and the secret it signs with.</summary>
        public void RegisterApp(string key, string secret)
        {
            apps[key] = secret;
        }

        /// <summary>The registered app's secret, or null.</summary>
        internal string AppSecret(string key)
        {
            string secret;
            return key != null && apps.TryGetValue(key, out secret) ? secret : null;
        }

        /// <summary>The served file or folder's key: its relative path, base64url-encoded ("" for the folder itself).</summary>
        internal string KeyOf(string path)
        {
            string relative = Path.GetRelativePath(Folder, path).Replace(Path.DirectorySeparatorChar, '/');
            return relative == "." ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(relative)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>The served file or folder with that key, or null.</summary>
        internal string PathOf(string key)
        {
            try
            {
                string encoded = key.Replace('-', '+').Replace('_', '/');
                string relative = Encoding.UTF8.GetString(Convert.FromBase64String(encoded.PadRight((encoded.Length + 3) / 4 * 4, '=')));
                string path = Path.GetFullPath(Path.Combine(Folder, relative));
                return path.StartsWith(Folder) && (File.Exists(path) || Directory.Exists(path)) ? path : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        internal string IssueToken()
        {
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return token;
        }

        /// <summary>Whether the request carries a token this server issued (a bearer header or an access_token).</summary>
        internal bool IsAuthorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            string token = header != null && header.StartsWith("Bearer ") ? header.Substring(7) : request.QueryString["access_token"];
            return token != null && tokens.ContainsKey(token);
        }

        internal static bool IsImage(string file)
        {
            return ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        internal static bool IsVideo(string file)
        {
            return VideoExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        /// <summary>The folder's sub-folders, then its photos and videos.</summary>
        internal static IEnumerable<string> Children(string folder)
        {
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(folder).Where(f => IsImage(f) || IsVideo(f)).OrderBy(f => f, StringComparer.Ordinal));
        }

        /// <summary>What the media file's header holds (see libnca's MediaHeader).</summary>
        internal static JsonObject MediaMeta(string file)
        {
            var meta = new JsonObject();
            using (FileStream stream = File.OpenRead(file))
            {
                libnca.MediaHeader.Read(stream, meta);
            }
            return meta;
        }

        /// <summary>Whether the folder holds photos or videos (an album, a set).</summary>
        internal static bool HoldsMedia(string folder)
        {
            return Children(folder).Any(File.Exists);
        }

        /// <summary>The folders (at any depth) that hold photos or videos: the albums and sets.</summary>
        internal IEnumerable<string> Sets()
        {
            return Directory.GetDirectories(Folder, "*", SearchOption.AllDirectories)
                .Where(HoldsMedia).OrderBy(d => d, StringComparer.Ordinal);
        }

        /// <summary>Width, height and duration (seconds) that the media file's header holds; 0 where it holds none.</summary>
        internal static (int Width, int Height, int Seconds) MediaInfo(string file)
        {
            JsonObject meta = MediaMeta(file);
            TimeSpan duration;
            return ((int)((uint?)meta["width"] ?? 0), (int)((uint?)meta["height"] ?? 0),
                TimeSpan.TryParse((string)meta["duration"], out duration) ? (int)duration.TotalSeconds : 0);
        }

        internal static void Reply(HttpListenerResponse response, int status, string body, string contentType = "application/json")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        internal static void Redirect(HttpListenerResponse response, string location)
        {
            response.StatusCode = 302;
            response.RedirectLocation = location;
            response.Close();
        }

        internal static void ReplyFile(HttpListenerResponse response, string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            requests.Enqueue(context.Request.Url.PathAndQuery);
            try
            {
                if (!live.Handle(context) && !flickr.Handle(context) && !google.Handle(context) && !facebook.Handle(context))
                {
                    Reply(context.Response, 404, "{\"error\":\"not found\"}");
                }
            }
            catch (Exception e)
            {
                try
                {
                    Reply(context.Response, 500, new JsonObject { ["error"] = e.Message }.ToJsonString());
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }
    }
}
