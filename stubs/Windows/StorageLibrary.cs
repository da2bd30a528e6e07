// Stand-in for the Windows.Storage members that browse and watch a library: KnownFolders.PicturesLibrary (the user's
// pictures folder: $XDG_PICTURES_DIR, else ~/Pictures), folder and file properties, item queries (Windows.Storage.Search)
// over System.IO, folder queries whose ContentsChanged follows a FileSystemWatcher, and Windows.Storage.FileProperties
// (basic, image and video properties, read from the file system and the file's header: dimensions, duration,
// orientation, EXIF camera, date taken and GPS position).
using global::System;
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.IO;
using global::System.Linq;
using global::System.Runtime.CompilerServices;
using global::System.Text.Json.Nodes;
using global::System.Threading;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.FileProperties;
using Windows.Storage.Search;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace System
{
    public static class WindowsRuntimeAwaitExtensions
    {
        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return ((TaskAsyncAction)source).Task.GetAwaiter();
        }
    }
}

namespace Windows.Storage
{
    public interface IStorageItem
    {
    }

    public static class KnownFolders
    {
        /// <summary>The user's pictures folder ($XDG_PICTURES_DIR, else ~/Pictures), made if missing.</summary>
        public static StorageFolder PicturesLibrary
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify);
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }

    public sealed partial class StorageFolder : IStorageItem
    {
        public string Name => global::System.IO.Path.GetFileName(Path);

        public string DisplayName => Name;

        public DateTimeOffset DateCreated => new DateTimeOffset(Directory.GetCreationTime(Path));

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return new TaskAsyncOperation<StorageFolder>(Task.Run(() => Directory.Exists(path)
                ? new StorageFolder(global::System.IO.Path.GetFullPath(path))
                : throw new FileNotFoundException("The system cannot find the folder specified.", path)));
        }

        public IAsyncAction DeleteAsync()
        {
            // This removes the folder and everything in it for good; WinRT's DeleteAsync without
            // an option moves the item to the Recycle Bin where it can.
            return new TaskAsyncAction(Task.Run(() => Directory.Delete(Path, true)));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return new TaskAsyncOperation<BasicProperties>(Task.FromResult(new BasicProperties(new DirectoryInfo(Path).LastWriteTime, 0)));
        }

        public StorageItemQueryResult CreateItemQueryWithOptions(QueryOptions queryOptions)
        {
            return new StorageItemQueryResult(this, queryOptions);
        }

        public StorageFolderQueryResult CreateFolderQueryWithOptions(QueryOptions queryOptions)
        {
            return new StorageFolderQueryResult(this, queryOptions);
        }
    }

    public sealed partial class StorageFile : IStorageItem
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif",
            [".mp4"] = "video/mp4", [".m4v"] = "video/mp4", [".mov"] = "video/quicktime", [".3gp"] = "video/3gpp",
            [".wmv"] = "video/x-ms-wmv", [".avi"] = "video/avi",
        };

        public string Name => global::System.IO.Path.GetFileName(Path);

        public string DisplayName => global::System.IO.Path.GetFileNameWithoutExtension(Path);

        /// <summary>The MIME type, by the file's extension.</summary>
        public string ContentType
        {
            get
            {
                string type;
                // Only the extensions listed get a type, and any other gives
                // application/octet-stream, where Windows takes the type from the file
                // associations registered on the system.
                return ContentTypes.TryGetValue(global::System.IO.Path.GetExtension(Path).ToLowerInvariant(), out type) ? type : "application/octet-stream";
            }
        }

        public StorageItemContentProperties Properties => new StorageItemContentProperties(Path);

        public IAsyncAction DeleteAsync()
        {
            // This deletes the file for good, where WinRT's DeleteAsync without an option moves it
            // to the Recycle Bin when it can.
            return new TaskAsyncAction(Task.Run(() => File.Delete(Path)));
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            var info = new FileInfo(Path);
            return new TaskAsyncOperation<BasicProperties>(Task.FromResult(new BasicProperties(info.LastWriteTime, (ulong)info.Length)));
        }
    }
}

namespace Windows.Storage.Search
{
    public enum FolderDepth
    {
        Shallow,
        Deep,
    }

    public sealed class QueryOptions
    {
        public FolderDepth FolderDepth { get; set; }

        /// <summary>Properties are read when asked for: nothing to prefetch.</summary>
        public void SetPropertyPrefetch(PropertyPrefetchOptions options, IEnumerable<string> propertiesToRetrieve)
        {
        }
    }

    public interface IStorageQueryResultBase
    {
    }

    public sealed class StorageItemQueryResult : IStorageQueryResultBase
    {
        private readonly StorageFolder folder;
        private readonly QueryOptions options;

        internal StorageItemQueryResult(StorageFolder folder, QueryOptions options)
        {
            this.folder = folder;
            this.options = options;
        }

        /// <summary>The folder's folders, then its files (each by name; with Deep, those of all sub-folders too).</summary>
        public IAsyncOperation<IReadOnlyList<IStorageItem>> GetItemsAsync()
        {
            return GetItemsAsync(0, uint.MaxValue);
        }

        public IAsyncOperation<IReadOnlyList<IStorageItem>> GetItemsAsync(uint startIndex, uint maxNumberOfItems)
        {
            return new TaskAsyncOperation<IReadOnlyList<IStorageItem>>(Task.Run(() =>
            {
                SearchOption depth = options.FolderDepth == FolderDepth.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                IEnumerable<IStorageItem> items = Directory.GetDirectories(folder.Path, "*", depth).OrderBy(d => d, StringComparer.Ordinal).Select(d => (IStorageItem)new StorageFolder(d))
                    .Concat(Directory.GetFiles(folder.Path, "*", depth).OrderBy(f => f, StringComparer.Ordinal).Select(f => new StorageFile(f)));
                return (IReadOnlyList<IStorageItem>)items.Skip((int)Math.Min(startIndex, int.MaxValue)).Take((int)Math.Min(maxNumberOfItems, int.MaxValue)).ToList();
            }));
        }
    }

    public sealed class StorageFolderQueryResult : IStorageQueryResultBase
    {
        private const int SettleMilliseconds = 200;
        private readonly StorageFolder folder;
        private readonly QueryOptions options;
        private FileSystemWatcher watcher;
        private Timer settle;
        private TypedEventHandler<IStorageQueryResultBase, object> contentsChanged;

        internal StorageFolderQueryResult(StorageFolder folder, QueryOptions options)
        {
            this.folder = folder;
            this.options = options;
        }

        /// <summary>
        /// Raised, once its changes have settled, when something in the folder (with Deep, in any sub-folder)
        /// was added, changed, renamed or deleted; watched while a handler is attached.
        /// </summary>
        public event TypedEventHandler<IStorageQueryResultBase, object> ContentsChanged
        {
            add
            {
                contentsChanged += value;
                // The watcher starts as soon as a handler is attached, whereas WinRT raises
                // ContentsChanged only after the query's results have been fetched once.
                if (watcher == null)
                {
                    settle = new Timer(s => contentsChanged?.Invoke(this, null));
                    watcher = new FileSystemWatcher(folder.Path) { IncludeSubdirectories = options.FolderDepth == FolderDepth.Deep };
                    FileSystemEventHandler changed = (s, e) => settle.Change(SettleMilliseconds, Timeout.Infinite);
                    watcher.Created += changed;
                    watcher.Changed += changed;
                    watcher.Deleted += changed;
                    watcher.Renamed += (s, e) => changed(s, e);
                    watcher.EnableRaisingEvents = true;
                }
            }
            remove
            {
                contentsChanged -= value;
                if (contentsChanged == null && watcher != null)
                {
                    watcher.Dispose();
                    settle.Dispose();
                    watcher = null;
                }
            }
        }

        public IAsyncOperation<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            SearchOption depth = options.FolderDepth == FolderDepth.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return new TaskAsyncOperation<IReadOnlyList<StorageFolder>>(Task.Run(() =>
                (IReadOnlyList<StorageFolder>)Directory.GetDirectories(folder.Path, "*", depth).OrderBy(d => d, StringComparer.Ordinal).Select(d => new StorageFolder(d)).ToList()));
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public enum PropertyPrefetchOptions
    {
        None = 0,
    }

    public enum PhotoOrientation
    {
        Unspecified,
        Normal,
        FlipHorizontal,
        Rotate180,
        FlipVertical,
        Transpose,
        Rotate270,
        Transverse,
        Rotate90,
    }

    public enum VideoOrientation
    {
        Normal = 0,
        Rotate90 = 90,
        Rotate180 = 180,
        Rotate270 = 270,
    }

    public sealed class BasicProperties
    {
        internal BasicProperties(DateTime modified, ulong size)
        {
            DateModified = new DateTimeOffset(modified);
            Size = size;
        }

        public DateTimeOffset DateModified { get; }

        public ulong Size { get; }
    }

    public sealed class StorageItemContentProperties
    {
        private readonly string path;

        internal StorageItemContentProperties(string path)
        {
            this.path = path;
        }

        public IAsyncOperation<ImageProperties> GetImagePropertiesAsync()
        {
            return new TaskAsyncOperation<ImageProperties>(Task.Run(() => new ImageProperties(Header(path))));
        }

        public IAsyncOperation<VideoProperties> GetVideoPropertiesAsync()
        {
            return new TaskAsyncOperation<VideoProperties>(Task.Run(() => new VideoProperties(Header(path), new FileInfo(path).Length)));
        }

        private static JsonObject Header(string path)
        {
            var meta = new JsonObject();
            using (FileStream stream = File.OpenRead(path))
            {
                libnca.MediaHeader.Read(stream, meta);
            }
            return meta;
        }

        internal static double? Coordinate(JsonObject meta, string key)
        {
            double value;
            return double.TryParse((string)meta[key], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }
    }

    public sealed class ImageProperties
    {
        internal ImageProperties(JsonObject meta)
        {
            DateTimeOffset taken;
            Width = (uint?)meta["width"] ?? 0;
            Height = (uint?)meta["height"] ?? 0;
            CameraManufacturer = (string)meta["camera_manufacturer"] ?? string.Empty;
            CameraModel = (string)meta["camera_model"] ?? string.Empty;
            Orientation = (PhotoOrientation)int.Parse((string)meta["orientation"] ?? "0", CultureInfo.InvariantCulture);
            DateTaken = DateTimeOffset.TryParseExact((string)meta["date_taken"], "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out taken)
                ? taken : default(DateTimeOffset);
            Latitude = StorageItemContentProperties.Coordinate(meta, "latitude");
            Longitude = StorageItemContentProperties.Coordinate(meta, "longitude");
        }

        public string CameraManufacturer { get; }
        public string CameraModel { get; }
        public DateTimeOffset DateTaken { get; }
        public uint Height { get; }
        /// <summary>
        /// Keywords, people names, rating and title are always empty or zero in this stub; Windows
        /// reads them from the file's metadata.
        /// </summary>
        public IList<string> Keywords { get; } = new List<string>();
        public double? Latitude { get; }
        public double? Longitude { get; }
        public PhotoOrientation Orientation { get; }
        public IReadOnlyList<string> PeopleNames { get; } = new List<string>();
        public uint Rating { get; }
        public string Title { get; } = string.Empty;
        public uint Width { get; }
    }

    public sealed class VideoProperties
    {
        /// <summary>The header's fields; the bitrate (bits per second) is the file's size over its duration.</summary>
        internal VideoProperties(JsonObject meta, long size)
        {
            TimeSpan duration;
            Width = (uint?)meta["width"] ?? 0;
            Height = (uint?)meta["height"] ?? 0;
            Duration = TimeSpan.TryParse((string)meta["duration"], CultureInfo.InvariantCulture, out duration) ? duration : TimeSpan.Zero;
            Bitrate = Duration > TimeSpan.Zero ? (uint)(size * 8 / Duration.TotalSeconds) : 0;
            Latitude = StorageItemContentProperties.Coordinate(meta, "latitude");
            Longitude = StorageItemContentProperties.Coordinate(meta, "longitude");
        }

        public uint Bitrate { get; }
        public IList<string> Directors { get; } = new List<string>();
        public TimeSpan Duration { get; }
        public uint Height { get; }
        public IList<string> Keywords { get; } = new List<string>();
        public double? Latitude { get; }
        public double? Longitude { get; }
        /// <summary>
        /// Orientation, year, rating, the name lists, publisher, subtitle and title keep their
        /// defaults in this stub; Windows reads them from the file's metadata.
        /// </summary>
        public VideoOrientation Orientation { get; }
        public IList<string> Producers { get; } = new List<string>();
        public string Publisher { get; } = string.Empty;
        public uint Rating { get; }
        public string Subtitle { get; } = string.Empty;
        public string Title { get; } = string.Empty;
        public uint Width { get; }
        public IList<string> Writers { get; } = new List<string>();
        public uint Year { get; }
    }
}
