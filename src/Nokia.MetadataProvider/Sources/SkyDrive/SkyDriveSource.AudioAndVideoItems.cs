/*
 * Builds audio and video metadata items from SkyDrive file data. GetMediaItemAsync screens the
 * input and dispatches on the media type to GetAudioMetadataAsync or GetVideoMetadataAsync, and it
 * keeps a result only if the result has a nonzero duration. When no test URL is set,
 * MediaInfoReValidationThroughNetwork measures every video duration and any audio duration the
 * data lacks. It gets a size from a ranged request, downloads that many leading bytes and feeds
 * them to libnca's MediaInfo. Failures inside these network probes are written to debug output and
 * become null results.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.IO;
using Nokia.MetadataProvider.Metadata;
using Windows.ApplicationModel.Resources;
using Microsoft.Live;
using System.Linq;

using libnca.Mediatags.MP4;
using libnca.Mediatags.MP3;
using libnca;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Provides media metadata from media files on Windows Live SkyDrive account.
    /// </summary>
    class SkyDriveSource : MetadataSourceBase
    {
        /// <summary>
        /// Returns null for input that is not SkyDriveData, has zero content length or is a folder,
        /// with the folder check ignoring case. Otherwise a case-sensitive switch on MediaType
        /// picks the builder, so "Audio" or "VIDEO" falls to the default and yields null.
        /// </summary>
        public async override Task<Item> GetMediaItemAsync (object itemData)
        {
            var mediaData = itemData as SkyDriveData;

            // The leading false lets each real condition sit on its own || line without changing
            // the result. Short-circuiting means the content length is fetched only for non-null
            // data.
            if (false
                || mediaData == null
                || await mediaData.GetMediaContentLengthAsync () == 0
                || (mediaData.MediaType != null && mediaData.MediaType.ToLowerInvariant () == "folder")) {

                return null;
            }

            var audioItem = default (Audio);
            var videoItem = default (Video);

            switch (mediaData.MediaType) {
            case "audio":
                audioItem = default (Audio);
                // GetAudioMetadataAsync returns Item, so the as-cast yields null for anything that
                // is not Audio, and the null check below rejects it.
                audioItem = await GetAudioMetadataAsync (itemData) as Audio;
                if (audioItem != null && HasMinimumAudioProperties(audioItem)) {
                    return audioItem;
                }
                // Leaving the switch reaches the final return null, so a rejected audio item ends
                // the same way as the video branch's explicit null.
                break;
            case "video":
                videoItem = default (Video);
                videoItem = await GetVideoMetadataAsync (itemData);
                if (videoItem != null && HasMinimumVideoProperties(videoItem)) {
                    return videoItem;
                }
                return null;
            default:
                return null;
            }

            return null;
        }

        /// <summary>
        /// Gets media item metadata (audio).
        /// </summary>
        /// <param name="itemData">Supplied data args or present SkyDrive data object</param>
        /// <returns>Returns filled <see cref="Item"/> object</returns>
        public async Task<Item> GetAudioMetadataAsync(object itemData)
        {
            // If itemData is not SkyDriveData, this cast yields null and the first property read
            // below throws NullReferenceException.
            var mediaData = itemData as SkyDriveData;

            // Create new instance of Audio
            var audioItem = new Audio ();

            // Actually filling properties
            audioItem.Album = mediaData.Album;
            audioItem.ContentLength = await mediaData.GetMediaContentLengthAsync ();
            audioItem.Copyright = mediaData.Copyright;
            // A null or empty description falls back to the file name.
            audioItem.Description = String.IsNullOrEmpty(mediaData.Description) ? mediaData.Name : mediaData.Description;
            audioItem.DateTaken = mediaData.DateTaken;
            audioItem.DateUploaded = mediaData.DateUploaded;
            audioItem.DifferentiatingId = mediaData.Id;
            // The disc number is fixed at 1 regardless of the source data.
            audioItem.DiscNumber = 1;
            audioItem.Format = mediaData.File_System_Info.Format;
            audioItem.Genre = mediaData.Genre;
            audioItem.Title = mediaData.Title;
            audioItem.TrackArtist = mediaData.Artist;
            // A null track yields 0. Any other value must parse as an unsigned integer or
            // uint.Parse throws: "7" gives 7, but "7/12" throws FormatException.
            audioItem.TrackNumber = mediaData.Track == null ? 0 : uint.Parse (mediaData.Track);
            // The location is dropped if it contains a digit-N-digit-E run, a space, or a minus
            // followed by a digit. For example, "47N8E", "New York" and "-33.8" all become null,
            // while "Paris" is kept.
            if (mediaData.Location != null) {
                audioItem.Location = Regex.IsMatch (mediaData.Location, "\\dN\\dE") ? null : mediaData.Location;
                audioItem.Location = audioItem.Location == null || Regex.IsMatch (audioItem.Location, " ") ? null : audioItem.Location;
                audioItem.Location = audioItem.Location == null || Regex.IsMatch (audioItem.Location, "-\\d") ? null : audioItem.Location;
            }

            // A non-blank TestUrl bypasses the network and takes the duration from TestDuration
            // instead.
            if (String.IsNullOrWhiteSpace (mediaData.TestUrl)) {
                if (mediaData.TrackDuration != 0) {
                    // TrackDuration is treated as milliseconds and divided by 1000 to get seconds.
                    audioItem.Duration = TimeSpan.FromSeconds (mediaData.TrackDuration/1000);
                } else {
                    var m4aDuration = default (TimeSpan);
                    var mp3Duration = default (TimeSpan);
                    var m4aNetInfo = default (MediaInfo);
                    var mp3NetInfo = default (MediaInfo);

                    try {
                        // Two separate downloads probe the same Source: the first reads the
                        // "General" section and the second reads the "Audio" section. If a probe
                        // returns null, Extract throws, and the catch below turns that into a null
                        // item.
                        m4aNetInfo = await MediaInfoReValidationThroughNetwork (mediaData.Source);
                        m4aNetInfo.Extract ("General", out m4aDuration);
                        m4aNetInfo.Close ();

                        mp3NetInfo = await MediaInfoReValidationThroughNetwork (mediaData.Source);
                        mp3NetInfo.Extract ("Audio", out mp3Duration);
                        mp3NetInfo.Close ();
                        // The larger of the two durations wins. For example, General 180000 ms and
                        // Audio 179500 ms give 180000 ms.
                        audioItem.Duration = TimeSpan.FromMilliseconds (Math.Max (m4aDuration.TotalMilliseconds, mp3Duration.TotalMilliseconds));
                    } catch (Exception exc) {
                        Debug.WriteLine (exc.Message);
                        Debug.WriteLine (exc.StackTrace);
                        // Any probe failure discards the whole audio item, so GetMediaItemAsync
                        // returns null for it.
                        return null;
                    }
                }
            } else {
                // TestDuration is parsed as milliseconds and rounded, so "1234.6" becomes 1235 ms.
                // A non-numeric string makes Double.Parse throw out of this method.
                audioItem.Duration = TimeSpan.FromMilliseconds (Math.Round (Double.Parse (mediaData.TestDuration)));
            }

            return audioItem;
        }

        /// <summary>
        /// Gets media item metadata (video).
        /// </summary>
        /// <param name="videoData">Supplied data args or present SkyDrive data object</param>
        /// <returns>Returns filled <see cref="Video"/> object</returns>
        public async Task<Video> GetVideoMetadataAsync (object videoData)
        {
            // The assertion runs only in debug builds. In release builds a null argument reaches
            // the final return null.
            Debug.Assert (videoData != null);

            // Storing current data object in accessible variable
            var mediaData = videoData as SkyDriveData;

            if (mediaData != null)
            {
                // Deferral
                await Task.Delay (1);

                // Create new metadata video item
                var videoItem = new Video { 
                    ContentLength = await mediaData.GetMediaContentLengthAsync (), 
                    DateTaken = mediaData.DateTaken, 
                    DateUploaded = mediaData.DateUploaded, 
                    Description = mediaData.Name, 
                    DifferentiatingId = mediaData.Id, 
                    Format = mediaData.File_System_Info.Format, 
                    Title = mediaData.Name
                };
                // Video keeps a location unless it has a space or a digit-N-digit-E run. Unlike
                // the audio rule, "-33.8" is kept here.
                if (mediaData.Location != null) {
                    if (!Regex.IsMatch (mediaData.Location, " ") && !Regex.IsMatch (mediaData.Location, "\\dN\\dE")) {
                        videoItem.Location = mediaData.Location;
                    }
                }
                   
                if (String.IsNullOrWhiteSpace (mediaData.TestUrl)) {
                    var m4aDuration = default (TimeSpan);
                    var mp4Duration = default (TimeSpan);
                    var m4aNetInfo = default (MediaInfo);
                    var mp4NetInfo = default (MediaInfo);

                    try {
                        // Both probes extract the "General" section, and the larger of the two
                        // durations is kept. A null probe result throws on Extract and is caught
                        // below.
                        m4aNetInfo = await MediaInfoReValidationThroughNetwork (mediaData.Source);
                        m4aNetInfo.Extract ("General", out m4aDuration);
                        m4aNetInfo.Close ();

                        mp4NetInfo = await MediaInfoReValidationThroughNetwork (mediaData.Source);
                        mp4NetInfo.Extract ("General", out mp4Duration);
                        mp4NetInfo.Close ();
                        videoItem.Duration = TimeSpan.FromMilliseconds (Math.Max (m4aDuration.TotalMilliseconds, mp4Duration.TotalMilliseconds));
                    } catch (Exception exc) {
                        Debug.WriteLine (exc.Message);
                        Debug.WriteLine (exc.StackTrace);
                        return null;
                    }
                } else {
                    videoItem.Duration = TimeSpan.FromMilliseconds (Math.Round (Double.Parse (mediaData.TestDuration)));
                }

                // The item is returned even with a zero duration; GetMediaItemAsync applies the
                // nonzero-duration rule.
                return videoItem;
            }

            return null;
        }

        #region Private methods

        /// <summary>
        /// Check current metadata item for audio data existence
        /// </summary>
        /// <param name="audioItem">Metadata item object accessor</param>
        /// <returns><c>true</c> if metadata has audio content, otherwise <c>false</c></returns>
        bool HasMinimumAudioProperties(Audio audioItem)
        {
            // Duration is a TimeSpan and can never be null, so a duration of exactly zero is what
            // marks the item as unusable.
            if (audioItem == null || audioItem.Duration.TotalMilliseconds == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check current metadata item for video data existence
        /// </summary>
        /// <param name="videoItem">Metadata item object accessor</param>
        /// <returns><c>true</c> if metadata has video content, otherwise <c>false</c></returns>
        bool HasMinimumVideoProperties(Video videoItem)
        {
            // Applies the same single rule as the audio check: only a zero duration rejects the
            // item.
            if (videoItem == null || videoItem.Duration.TotalMilliseconds == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works in two phases. A small ranged request learns a byte count from a response header,
        /// and a second ranged download fetches that many bytes into memory for MediaInfo. Callers
        /// must call Close on the result and must handle null.
        /// </summary>
        async Task<MediaInfo> MediaInfoReValidationThroughNetwork(string url)
        {
            // This is the prefix of the resource map that holds the range header's name, value
            // format and delimiter.
            string implPartNameSpace = "Nokia.MetadataProvider.Sources.SkyDrive.";

            var request = HttpWebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";

            var response = default (long);
            var delimeter = new char[] { '/' };
            var urlParts = request.RequestUri.AbsolutePath.Split (delimeter);
            var fileName = urlParts == null || urlParts.Length == 0 ? "" : urlParts[urlParts.Length - 1];

            try {
                // The range value is built from a resource format string with the arguments "0"
                // and "10240". The size is read from the response header that this request
                // prompts.
                var range_String = String.Format(ResourceLoader.GetForCurrentView(implPartNameSpace + "CurrentSkyDriveSource").GetString("DownloadContentRangeString"), "0", "10240");
                request.Headers[ResourceLoader.GetForCurrentView(implPartNameSpace + "CurrentSkyDriveSource").GetString("DownloadContentRangeNameString")] = range_String;
                using (var landingResponse = await request.GetResponseAsync()) {
                    response = GetContentLandingResponceSize(landingResponse);
                }
            }
            catch (Exception exc) {
                // The retry reuses the same request object. If the header was already set before
                // the failure, the retry carries it too.
                Debug.WriteLine ("Retry response. " + exc.Message);
                try {
                    using (var landingResponse = await request.GetResponseAsync()) {
                        response = GetContentLandingResponceSize(landingResponse);
                    }
                } catch (Exception ex) {
                    Debug.WriteLine(ex.StackTrace + "\n" + ex.Message);
                    // If the size request fails twice, the method gives up and returns null.
                    return null;
                }
            }

            var responceData = default (MemoryStream);
            const int bufferSize = 1024;

            try {
                var bufferBytes = new byte[bufferSize];
                responceData = new MemoryStream ();
                var httpClient = new HttpClient ();

                var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
                // RangeHeaderValue(0, response) is inclusive, so up to response + 1 bytes may
                // arrive. The loop below counts down only response bytes.
                httpRequest.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, response);

                using (var rangeResponse = await httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead))
                {
                    var contentStream = await rangeResponse.Content.ReadAsStreamAsync();

                    // The chunk size is the smaller of the remaining count and 1024. It is
                    // computed once and reused for every pass.
                    var totalBytesCount = response > bufferSize ? bufferSize : (int)response;

                    do
                    {
                        var read_bytes_count = 0;
                        // Keeps reading until the chunk is full, because Stream.Read may return
                        // fewer bytes than asked. A total of zero skips the loop, which then exits
                        // after one empty write.
                        while (read_bytes_count < totalBytesCount && totalBytesCount>0)
                        {
                            var chunkBytesCount = contentStream.Read(bufferBytes, read_bytes_count, totalBytesCount - read_bytes_count);
                            if (chunkBytesCount == 0) {
                                // When the stream ends early, setting response to the bytes read
                                // so far makes the subtraction below reach zero, which ends the
                                // outer loop.
                                response = read_bytes_count;
                                break;
                            }
                            read_bytes_count += chunkBytesCount;
                        }

                        // Write to stream
                        responceData.Write(bufferBytes, 0, read_bytes_count);

                        // Worked example for response 3000: the first two passes take 1024 each,
                        // leaving 952. The third pass asks for up to 1024 bytes; if the stream
                        // ends, response becomes the count read and drops to zero.
                        response -= read_bytes_count;
                    } while (response > 0);

                    bufferBytes = null;
                    httpClient.Dispose();
                    httpClient = null;

                    // Extraction of media metadata
                    var mediaInfo = new MediaInfo ();
                    // The downloaded bytes are copied into unmanaged memory from AllocHGlobal
                    // because MediaInfo reads them through a pointer.
                    var bytes = responceData.ToArray();
                    var buffer = new MediaInfo.Stream_Info
                    {
                        Address = System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length),
                        Size = bytes.Length
                    };

                    //Copying memory
                    System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer.Address, bytes.Length);

                    //Loading buffer to libnca's media info
                    if (mediaInfo.Open_Buffer_Init (buffer.Size, 0) == 1)
                    {
                        // The buffer is fed only when Open_Buffer_Init returns 1. The listed
                        // return codes of Open_Buffer_Continue are only logged, other codes pass
                        // silently, and the MediaInfo is returned either way.
                        switch (mediaInfo.Open_Buffer_Continue (buffer.Address, bytes.Length))
                        {
                            case 0d:
                                Debug.WriteLine ("libnca.MediaInfoును err");
                                break;
                            case 1d:
                                Debug.WriteLine ("libnca.MediaInfo నా err");
                                break;
                            case 3d:
                                Debug.WriteLine ("libnca.MediaInfo ను ౪ఄీ err");
                                break;
                            case 9d:
                                Debug.WriteLine ("libnca.MediaInfo සූ err");
                                break;
                        }
                    }

                    //Freing memory buffer
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer.Address);
                    // Clearing Address after FreeHGlobal leaves the struct pointing at nothing
                    // rather than at freed memory.
                    buffer.Address = IntPtr.Zero;

                    return mediaInfo;
                }
            } catch (TaskCanceledException errTimeOut) {
                // A timeout is logged and falls through to the final return null.
                Debug.WriteLine(errTimeOut.Message);
                Debug.WriteLine(errTimeOut.StackTrace);
            } catch (Exception exc) {
                Debug.WriteLine(exc.Message);
                Debug.WriteLine(exc.StackTrace);
                return null;
            } finally {
                // The memory stream is disposed on every path, including the successful return.
                responceData.Dispose ();
            }

            return null;
        }

        /// <summary>
        /// Reads the range response header named in resources, splits it on the resource delimiter
        /// characters and parses the last piece as a number. If the delimiter were '/', "bytes
        /// 0-10239/52341" would give 52341. A missing header makes Split throw, and the caller's
        /// catch handles it.
        /// </summary>
        static long GetContentLandingResponceSize (WebResponse response)
        {
            var contentRangeSlice = response.Headers[ResourceLoader.GetForCurrentView("Nokia.MetadataProvider.Sources.SkyDrive.CurrentSkyDriveSource").GetString("DownloadContentRangeNameString")]
                .Split(ResourceLoader.GetForCurrentView("Nokia.MetadataProvider.Sources.SkyDrive.CurrentSkyDriveSource").GetString("DownloadContentRangeDelimiterCharacter").ToCharArray());
            var contentRangeString = contentRangeSlice[contentRangeSlice.Length - 1];

            var contentRangeNum = 0L;

            if (Int64.TryParse (contentRangeString, out contentRangeNum)) {
                return contentRangeNum;
            }

            // An unparsable value gives 0, so the caller then requests only the range 0 to 0.
            return 0;
        }
        #endregion
    }
}
