/*
 * Implements INcaDataService by forwarding every call unchanged to one NcaHttpRequest, which
 * builds the routes and sends them through an INcaHttpClient. A null client makes NcaHttpRequest
 * create a real NcaHttpClient; passing one lets callers substitute the transport.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    internal class NcaDataService : INcaDataService {
        private NcaHttpRequest ncaHttpRequest;

        public NcaDataService(INcaHttpClient ncaHttpClient = null) {
            this.ncaHttpRequest = new NcaHttpRequest(ncaHttpClient);
        }

        /// <summary>
        /// A startIndex of -1 fetches the whole listing in windows of up to 10 items; any other
        /// value requests only the startIndex-endIndex window.
        /// </summary>
        public NcaDirectoryList GetPeerDirectoryListing(string userID, string uuid, string subFolder = null,
            int startIndex = 0, int endIndex = 0, NcaHttpRequest.OnChildFilesChangedDelegate childFilesChanged = null) {
            return this.ncaHttpRequest.GetPeerDirectoryListing(userID, uuid, subFolder, startIndex, endIndex, childFilesChanged);
        }

        public NcaDirectoryList GetPeerVideoDirectoryListing(string userID, string uuid, string subFolder = null,
            int startIndex = 0, int endIndex = 0) {
            return this.ncaHttpRequest.GetPeerVideoDirectoryListing(userID, uuid, subFolder, startIndex, endIndex);
        }

        /// <summary>
        /// path must be the full DELETE URL; true means the client returned an empty string.
        /// </summary>
        public bool DeleteMedia(string userID, string ncaUID, string path) {
            return this.ncaHttpRequest.DeleteMedia(userID, ncaUID, path);
        }

        public bool UploadFile(string post_request, string content, string filePath) {
            return this.ncaHttpRequest.UploadFile(post_request, content, filePath);
        }

        public string GetPeerList(string userID) {
            return this.ncaHttpRequest.GetPeerList(userID);
        }
    }
}
