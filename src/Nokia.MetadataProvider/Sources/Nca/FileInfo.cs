/*
 * Holds a requested file's path and name; inside this namespace, FileInfo resolves to this class
 * rather than System.IO.FileInfo.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Info about requested file
    /// </summary>
    internal class FileInfo
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public FileInfo(string filePath, string fileName)
        {
            FileName = fileName;
            FilePath = filePath;
        }
    }
}
