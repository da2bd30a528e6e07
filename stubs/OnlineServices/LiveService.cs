// The OneDrive/Live part of the online services stand-in: the sign-in (authorize, then a redirect to the callback
// with a token) and the Live REST API under /v5.0/ in the form the SkyDrive source reads it. The served folder is the
// SkyDrive root; a sub-folder is an album when it holds photos or videos, else a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace OnlineServices
{
    internal sealed class LiveService
    {
        private const string ApiPrefix = "/v5.0/";
        private const string RootId = "folder.root";

        private readonly OnlineServicesServer server;
        private readonly string userId = "user." + Environment.UserName.GetHashCode().ToString("x8");

        public LiveService(OnlineServicesServer server)
        {
            this.server = server;
        }

        public bool Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            if (path == "/oauth20_authorize.srf")
            {
                // The redirect back carries a fresh token at once, with no sign-in or consent page
                // as the real login.live.com shows; expires_in is a fixed 3600 and the scope is
                // echoed from the request.
                OnlineServicesServer.Redirect(context.Response, request.QueryString["redirect_uri"] + "#access_token=" + server.IssueToken()
                    + "&token_type=bearer&expires_in=3600&scope=" + Uri.EscapeDataString(request.QueryString["scope"] ?? string.Empty));
                return true;
            }
            if (!path.StartsWith(ApiPrefix))
            {
                return false;
            }

            string[] parts = path.Substring(ApiPrefix.Length).Trim('/').Split('/');
            // Content is served before the token check, so it needs no access token here, unlike
            // the real Live API.
            if (parts.Length == 2 && parts[1] == "content")
            {
                OnlineServicesServer.ReplyFile(context.Response, PathOf(parts[0]) ?? throw new FileNotFoundException());
                return true;
            }
            if (!server.IsAuthorized(request))
            {
                Error(context.Response, 401, "request_token_invalid", "The access token isn't valid.");
                return true;
            }

            JsonObject reply = Route(parts, request);
            if (reply == null)
            {
                Error(context.Response, 404, "resource_not_found", "The resource '" + path + "' doesn't exist.");
            }
            else
            {
                OnlineServicesServer.Reply(context.Response, 200, reply.ToJsonString());
            }
            return true;
        }

        private JsonObject Route(string[] parts, HttpListenerRequest request)
        {
            string owner = parts[0] == "me" || parts[0] == userId ? "me" : null;
            if (owner != null && parts.Length == 1)
            {
                return new JsonObject { ["id"] = userId, ["name"] = Environment.UserName };
            }
            if (owner != null && parts.Length >= 2 && parts[1] == "albums")
            {
                return Page(server.Sets().Select(Describe).ToList(), request);
            }
            if (owner != null && parts.Length >= 2 && parts[1] == "skydrive")
            {
                string folder = parts.Length == 2 ? server.Folder
                    : parts[2] == "camera_roll" ? Path.Combine(server.Folder, "Camera Roll") : null;
                return folder != null && Directory.Exists(folder) ? Describe(folder) : null;
            }

            string file = PathOf(parts[0]);
            if (file == null)
            {
                return null;
            }
            if (parts.Length == 1)
            {
                return Describe(file);
            }
            if (parts[1] == "files" && Directory.Exists(file))
            {
                IEnumerable<string> children = OnlineServicesServer.Children(file);
                string filter = request.QueryString["filter"] ?? string.Empty;
                if (filter.Contains("folders") || filter.Contains("albums"))
                {
                    children = children.Where(Directory.Exists);
                }
                Func<string, DateTime> updated = f => File.GetLastWriteTimeUtc(f);
                children = request.QueryString["sort_order"] == "descending" ? children.OrderByDescending(updated) : children.OrderBy(updated);
                return Page(children.Select(Describe).ToList(), request);
            }
            if (parts[1] == "tags")
            {
                // Tags are always an empty list here, while the real service lists the item's
                // tags.
                return new JsonObject { ["data"] = new JsonArray() };
            }
            return null;
        }

        /// <summary>The items from offset, at most limit of them.</summary>
        private static JsonObject Page(List<JsonObject> items, HttpListenerRequest request)
        {
            int offset = int.TryParse(request.QueryString["offset"], out offset) ? Math.Max(offset, 0) : 0;
            int limit = int.TryParse(request.QueryString["limit"], out limit) && limit > 0 ? limit : items.Count;
            return new JsonObject { ["data"] = new JsonArray(items.Skip(offset).Take(limit).ToArray<JsonNode>()) };
        }

        private string IdOf(string path)
        {
            return path == server.Folder ? RootId : (Directory.Exists(path) ? "folder." : "file.") + server.KeyOf(path);
        }

        /// <summary>The file or folder with that id, or null.</summary>
        private string PathOf(string id)
        {
            if (id == RootId)
            {
                return server.Folder;
            }
            int dot = id.IndexOf('.');
            return dot < 0 ? null : server.PathOf(id.Substring(dot + 1));
        }

        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss") + "+0000";
        }

        private JsonObject Describe(string path)
        {
            string id = IdOf(path);
            string parent = path == server.Folder ? null : Path.GetDirectoryName(path);
            // The description is always null in this stub, where the real service gives the item's
            // description.
            var item = new JsonObject
            {
                ["id"] = id,
                ["name"] = path == server.Folder ? "SkyDrive" : Path.GetFileName(path),
                ["parent_id"] = parent == null ? null : IdOf(parent),
                ["link"] = server.BaseUrl + ApiPrefix + id,
                ["created_time"] = Time(File.GetCreationTimeUtc(path)),
                ["updated_time"] = Time(File.GetLastWriteTimeUtc(path)),
                ["description"] = null,
            };
            if (Directory.Exists(path))
            {
                item["type"] = path != server.Folder && OnlineServicesServer.HoldsMedia(path) ? "album" : "folder";
                item["count"] = OnlineServicesServer.Children(path).Count();
                return item;
            }

            string content = server.BaseUrl + ApiPrefix + id + "/content";
            var (width, height, seconds) = OnlineServicesServer.MediaInfo(path);
            item["size"] = new FileInfo(path).Length;
            item["width"] = width;
            item["height"] = height;
            item["source"] = content;
            item["picture"] = content;
            if (OnlineServicesServer.IsVideo(path))
            {
                item["type"] = "video";
                item["duration"] = seconds * 1000;
                // The bitrate is a fixed 0 here, where the real service reports the video's
                // bitrate.
                item["bitrate"] = 0;
                item["from"] = new JsonObject { ["id"] = userId, ["name"] = Environment.UserName };
                item["to"] = new JsonObject { ["data"] = new JsonArray(new JsonObject { ["id"] = userId }) };
                item["format"] = new JsonArray(new JsonObject { ["filter"] = "odata.default", ["width"] = width, ["height"] = height });
                item["tags_enabled"] = false;
                item["tags_count"] = 0;
            }
            else
            {
                item["type"] = "photo";
                item["album"] = new JsonObject { ["id"] = IdOf(parent), ["name"] = Path.GetFileName(parent) };
                item["thumbnails"] = new JsonObject { ["data"] = new JsonArray(new JsonObject { ["source"] = content }) };
            }
            return item;
        }

        private static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            OnlineServicesServer.Reply(response, status, new JsonObject
            {
                ["error"] = new JsonObject { ["code"] = code, ["message"] = message },
            }.ToJsonString());
        }
    }
}
