/*
 * String constants for HTTP verbs, the JSON content type, route fragments and the range header
 * name. Routes are built by plain concatenation, as in HttpApitagBegin + user + HttpApiTagDevices
 * + device + HttpApiTagFsPicturesCaps, so each fragment's leading and trailing '/' matters.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    /// <summary>
    /// This class stores consts.
    /// </summary>
    internal sealed class NcaConnectConsts {
        public const string HttpMethodGet = "GET";

        public const string HttpMethodPost = "POST";

        public const string HttpMethodPut = "PUT";

        public const string HttpMethodDelete = "DELETE";

        public const string HttpContentTypeJson = "application/json";

        public const string HttpApitagBegin = "api/v1.0/users/";

        public const string HttpApiTagDevices = "/devices/";

        /// <summary>
        /// No trailing '/': this ends the device-list route, whereas HttpApiTagDevices is followed
        /// by a device ID.
        /// </summary>
        public const string HttpApiTagGetDevices = "/devices";

        public const string HttpApiTagPictures = "/Pictures";

        public const string HttpApiTagPicturesCaps = "/Pictures/";

        public const string HttpApiTagFsPicturesCaps = "/fs/Pictures/";

        public const string HttpApiTagVideos = "/Videos";

        public const string HttpApiTagVideosCaps = "/Videos/";

        public const string HttpApiTagFsVideoCaps = "/fs/Videos/";

        /// <summary>
        /// Carries values such as items=0-10 built by NcaConnectUtil.
        /// </summary>
        public const string HttpRequestHeadernameNccRange = "X-NCC-Range";
    }
}
