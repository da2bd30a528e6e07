// Part of the libnca stand-in (see NCAServer.cs): the one phone it serves. Its Pictures and Videos are one local
// folder: Pictures shows the folder's sub-folders and images, Videos its sub-folders and videos. The metadata of a
// file is read from the file (size, time, and the dimensions and duration its header holds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace libnca
{
    internal sealed class EmulatedPhone : IDisposable
    {
        private const int SettleMilliseconds = 300;
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".3gp", ".wmv", ".avi" };

        private readonly string folder;
        private readonly string userName;
        private readonly Action<JsonObject> notify;
        private readonly FileSystemWatcher watcher;
        private readonly Dictionary<string, bool> pendingWrites = new Dictionary<string, bool>();

        public EmulatedPhone(string folder, string userName, Action<JsonObject> notify)
        {
            this.folder = Path.GetFullPath(folder);
            this.userName = userName;
            this.notify = notify;
            Directory.CreateDirectory(this.folder);
            watcher = new FileSystemWatcher(this.folder) { IncludeSubdirectories = true };
            watcher.Created += (s, e) => OnWritten(e.FullPath, true);
            watcher.Changed += (s, e) => OnWritten(e.FullPath, false);
            watcher.Deleted += (s, e) => OnDeleted(e.FullPath);
            watcher.Renamed += (s, e) =>
            {
                OnDeleted(e.OldFullPath);
                OnWritten(e.FullPath, true);
            };
            watcher.EnableRaisingEvents = true;
        }

        public string Uuid { get; } = Guid.NewGuid().ToString();

        public string PairingStatus { get; set; } = string.Empty;

        public JsonObject DeviceJson()
        {
            return new JsonObject
            {
                ["uuid"] = Uuid,
                ["private_ip"] = "127.0.0.1",
                ["status"] = "on",
                ["friendly_name"] = "Lumia (emulated)",
                ["hostname"] = "lumia-emulated",
                ["device_type"] = "phone",
                ["meta"] = new JsonObject { ["pairing_status"] = PairingStatus },
            };
        }

        /// <summary>
        /// The listing of a folder in the Pictures or Videos view ("items=from-to" picks a range), or the file's bytes
        /// (then null is returned); null and no file where there is no such folder or file.
        /// </summary>
        public string List(string kind, string relative, string range, out byte[] file)
        {
            if (PairingStatus != "paired")
            {
                throw new UnauthorizedAccessException();
            }
            file = null;
            string path = Path.GetFullPath(Path.Combine(folder, relative));
            if (!path.StartsWith(folder) || (kind != "Pictures" && kind != "Videos"))
            {
                return null;
            }
            if (File.Exists(path))
            {
                file = File.ReadAllBytes(path);
                return null;
            }
            if (!Directory.Exists(path))
            {
                return null;
            }

            string[] extensions = kind == "Pictures" ? ImageExtensions : VideoExtensions;
            var entries = Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal)
                .Concat(Directory.GetFiles(path).Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal))
                .ToList();
            int from = 0, to = entries.Count - 1;
            if (range != null && range.StartsWith("items="))
            {
                string[] bounds = range.Substring(6).Split('-');
                from = int.Parse(bounds[0]);
                to = Math.Min(to, int.Parse(bounds[1]));
            }
            var items = new JsonArray();
            for (int i = from; i <= to; i++)
            {
                items.Add(Entry(entries[i]));
            }
            return new JsonObject
            {
                ["type"] = kind,
                ["uuid"] = Uuid,
                ["total"] = entries.Count,
                ["offset"] = from,
                ["items"] = items,
            }.ToJsonString();
        }

        public void Dispose()
        {
            watcher.Dispose();
        }

        // The URL path of the folder that holds the entry, in the view of its kind (Pictures for folders)
        private string FolderPath(string entry, string kind)
        {
            string relative = Path.GetRelativePath(folder, Path.GetDirectoryName(entry));
            string escaped = relative == "." ? string.Empty : string.Join("/", relative.Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString)) + "/";
            return "/api/v1.0/users/" + userName + "/devices/" + Uuid + "/fs/" + kind + "/" + escaped;
        }

        private static string KindOf(string entry)
        {
            return VideoExtensions.Contains(Path.GetExtension(entry).ToLowerInvariant()) ? "Videos" : "Pictures";
        }

        private JsonObject Entry(string entry)
        {
            bool isDir = Directory.Exists(entry);
            string folderPath = FolderPath(entry, KindOf(entry));
            string name = Path.GetFileName(entry);
            return new JsonObject
            {
                ["uri"] = "http://localhost:9000" + folderPath + Uri.EscapeDataString(name),
                ["name"] = name,
                ["path"] = folderPath,
                ["is_dir"] = isDir,
                ["meta"] = isDir ? new JsonObject() : Metadata(entry, folderPath + Uri.EscapeDataString(name)),
            };
        }

        private static JsonObject Metadata(string file, string url)
        {
            var info = new FileInfo(file);
            var meta = new JsonObject
            {
                ["size"] = info.Length,
                ["date"] = info.LastWriteTime.ToString("yyyy:MM:dd HH:mm:ss"),
                ["thumb_url"] = url,
                ["resize_url"] = url,
            };
            using (FileStream stream = File.OpenRead(file))
            {
                MediaHeader.Read(stream, meta);
            }
            return meta;
        }

        private static bool IsMedia(string entry)
        {
            string extension = Path.GetExtension(entry).ToLowerInvariant();
            return ImageExtensions.Contains(extension) || VideoExtensions.Contains(extension);
        }

        // A file is reported once its writes have settled: NEW when it was created meanwhile, else EDIT.
        private void OnWritten(string path, bool created)
        {
            if (!created && Directory.Exists(path))
            {
                return;
            }
            lock (pendingWrites)
            {
                bool wasCreated;
                if (pendingWrites.TryGetValue(path, out wasCreated))
                {
                    pendingWrites[path] = wasCreated || created;
                    return;
                }
                pendingWrites[path] = created;
            }
            Task.Delay(SettleMilliseconds).ContinueWith(t =>
            {
                bool isNew;
                lock (pendingWrites)
                {
                    isNew = pendingWrites[path];
                    pendingWrites.Remove(path);
                }
                try
                {
                    if (Directory.Exists(path))
                    {
                        notify(Notification("media.pictures", "NEW", path, true));
                    }
                    else if (File.Exists(path) && IsMedia(path))
                    {
                        JsonObject notification = Notification("_.media." + KindOf(path).ToLowerInvariant(), isNew ? "NEW" : "EDIT", path, false);
                        notification["meta"] = Metadata(path, FolderPath(path, KindOf(path)) + Uri.EscapeDataString(Path.GetFileName(path)));
                        notify(notification);
                    }
                }
                catch (IOException)
                {
                    // gone or still locked: a later event reports it
                }
            });
        }

        private void OnDeleted(string path)
        {
            bool isDir = !IsMedia(path);
            notify(Notification("media." + KindOf(path).ToLowerInvariant(), "DEL", path, isDir));
        }

        private JsonObject Notification(string type, string status, string path, bool isDir)
        {
            string folderPath = FolderPath(path, KindOf(path));
            string name = Path.GetFileName(path);
            return new JsonObject
            {
                ["type"] = type,
                ["status"] = status,
                ["uri"] = "http://localhost:9000" + folderPath + Uri.EscapeDataString(name),
                ["name"] = name,
                ["path"] = folderPath,
                ["is_dir"] = isDir,
            };
        }
    }
}
