using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Represents a metadata source, which is implementation for communicating with SkyDrive service
    /// </summary>
    internal partial class SkyDriveSource : MetadataSourceBase
    {
        /// <summary>
        /// Asynchronously gets video items
        /// </summary>
        /// <param name="id">Video's meta data id</param>
        /// <returns>Video meta data</returns>
        public async Task<Metadata.Video> GetVideoMetadata(string id)
        {
            // ConfigureAwait(false) lets the rest of this method run off the caller's context.
            var item = await _accessBehavior.GetVideoInformation(id).ConfigureAwait(false);

            return await GetVideoMetadataAsync(item);
        }

        /// <summary>
        /// Gets people tags
        /// </summary>
        /// <param name="id">Person's id</param>
        /// <returns>An array of tags</returns>
        public async Task<string[]> GetPeopleTagsMetadata(string id)
        {
            dynamic items = await _accessBehavior.GetPeopleTagsMetadata(id);
            var tags = new string[items.Count];
            int index = 0;

            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    var user = item.user;
                    if (user != null && user.name != null)
                    {
                        tags[index++] = user.name as string;
                    }
                }
                // Users without a name are skipped and the array is trimmed to those written, so
                // three items with one unnamed give two tags.
                Array.Resize(ref tags, index);
            }
            else
            {
                // An empty result gives one empty string, not an empty array, so callers see
                // Length 1.
                tags = new string[] { string.Empty };
            }

            return tags;
        }
    }
}
