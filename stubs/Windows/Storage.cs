// Stand-in for Windows.Storage (StorageFile, StorageFolder, ApplicationData, FileIO) and Windows.Storage.Streams
// (the file's read stream and DataReader), over System.IO: a StorageFile or StorageFolder is a path on the local
// file system; the app's local folder is LocalApplicationData/Backend.
using global::System.IO;
using global::System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum CreationCollisionOption
    {
        OpenIfExists = 3,
    }

    public sealed class ApplicationData
    {
        private ApplicationData()
        {
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; } = new StorageFolder(global::System.IO.Path.Combine(
            global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.LocalApplicationData, global::System.Environment.SpecialFolderOption.DoNotVerify), "Backend"));
    }

    public sealed partial class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>Creates the file (a relative name, '\\' or '/' between folders) and the folders it needs.</summary>
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return new TaskAsyncOperation<StorageFile>(Task.Run(() =>
            {
                string path = global::System.IO.Path.Combine(Path, desiredName.Replace('\\', '/'));
                Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(path));
                using (new FileStream(path, FileMode.OpenOrCreate))
                {
                }
                return new StorageFile(path);
            }));
        }
    }

    public static class FileIO
    {
        public static IAsyncAction AppendTextAsync(StorageFile file, string contents)
        {
            return new TaskAsyncAction(File.AppendAllTextAsync(file.Path, contents));
        }
    }

    public sealed partial class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// This is true whenever the file exists on disk; WinRT's IsAvailable instead tells whether
        /// the file can be opened now, which can be false for a file kept only in the cloud.
        /// </summary>
        public bool IsAvailable => File.Exists(Path);

        public global::System.DateTimeOffset DateCreated => new global::System.DateTimeOffset(File.GetCreationTime(Path));

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return new TaskAsyncOperation<StorageFile>(Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                }
                // A relative path is resolved against the working directory here, where WinRT
                // accepts only absolute paths.
                return new StorageFile(global::System.IO.Path.GetFullPath(path));
            }));
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return new TaskAsyncOperation<IRandomAccessStreamWithContentType>(
                Task.Run(() => (IRandomAccessStreamWithContentType)new FileInputStream(File.OpenRead(Path))));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : global::System.IDisposable
    {
    }

    public interface IRandomAccessStreamWithContentType : IInputStream
    {
        ulong Size { get; }
    }

    internal sealed class FileInputStream : IRandomAccessStreamWithContentType
    {
        internal FileInputStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public ulong Size => (ulong)Stream.Length;

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    public sealed class DataReader : global::System.IDisposable
    {
        private readonly FileInputStream input;
        private readonly MemoryStream loaded = new MemoryStream();

        public DataReader(IInputStream inputStream)
        {
            // Only a stream opened by this stub's OpenReadAsync can be read; any other
            // IInputStream throws InvalidCastException, unlike WinRT's DataReader.
            input = (FileInputStream)inputStream;
        }

        /// <summary>Reads up to count bytes from the stream into the reader; the result is the number read.</summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return new TaskAsyncOperation<uint>(Task.Run(async () =>
            {
                byte[] buffer = new byte[count];
                int total = 0, read;
                while (total < buffer.Length && (read = await input.Stream.ReadAsync(buffer, total, buffer.Length - total)) > 0)
                {
                    total += read;
                }
                long position = loaded.Position;
                loaded.Seek(0, SeekOrigin.End);
                loaded.Write(buffer, 0, total);
                loaded.Position = position;
                return (uint)total;
            }));
        }

        /// <summary>Fills value from the loaded bytes; fails when fewer are loaded.</summary>
        public void ReadBytes(byte[] value)
        {
            if (loaded.Length - loaded.Position < value.Length)
            {
                throw new global::System.InvalidOperationException("The operation attempted to access data outside the valid range");
            }
            loaded.ReadExactly(value, 0, value.Length);
        }

        public void Dispose()
        {
            loaded.Dispose();
            input.Dispose();
        }
    }
}
