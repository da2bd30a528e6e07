/*
 * Declares synchronous NCA peer operations: directory listings by user and device identifiers,
 * plus upload, media deletion and peer-list retrieval, returning plain results.
 */
namespace Nokia.MetadataProvider.Sources.Nca
{
    internal interface INcaDataService
    {
        /// <summary>
        /// Only this listing accepts a child-files-changed delegate; the video listing below has no
        /// such parameter.
        /// </summary>
        NcaDirectoryList GetPeerDirectoryListing(string userID, string uuid, string subFolder = null, int startIndex = 0, int endIndex = 0, NcaHttpRequest.OnChildFilesChangedDelegate childFilesChanged = null);

        NcaDirectoryList GetPeerVideoDirectoryListing(string userID, string uuid, string subFolder = null, int startIndex = 0, int endIndex = 0);

        bool UploadFile(string post_request, string content, string filePath);

        bool DeleteMedia(string userID, string ncaUID, string path);

        string GetPeerList(string userID);
    }
}
