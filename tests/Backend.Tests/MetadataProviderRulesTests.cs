using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Sources.Nca;
using Xunit;

namespace Backend.Tests
{
    public class MetadataProviderRulesTests
    {
        [Fact]
        public void FileTypesGoByExtension()
        {
            Assert.True(FileTypes.IsOsSupportedImageFile("WP_001.JPG"));
            Assert.True(FileTypes.IsOsSupportedImageFile("pano.npo"));
            Assert.False(FileTypes.IsOsSupportedImageFile("WP_002.mp4"));
            Assert.True(FileTypes.IsOsSupportedVideoFile("WP_002.MP4"));
            Assert.True(FileTypes.IsOsSupportedMediaFile("clip.3gp"));
            Assert.False(FileTypes.IsOsSupportedMediaFile("notes.txt"));
            Assert.False(FileTypes.IsOsSupportedMediaFile("jpg"));
        }

        [Fact]
        public void DirectoryListingTypesEachItemsMetadataByTheListingsType()
        {
            NcaDirectoryList videos = NcaJsonSerializer.DeserializeDirectory(
                "{\"type\":\"Videos\",\"total\":2,\"offset\":0,\"items\":[" +
                "{\"name\":\"Camera Roll\",\"path\":\"/fs/Videos/\",\"is_dir\":true,\"meta\":{}}," +
                "{\"name\":\"v.mp4\",\"path\":\"/fs/Videos/\",\"is_dir\":false,\"meta\":{\"width\":320,\"height\":240,\"size\":9,\"duration\":\"0:00:05\"}}]}");
            Assert.Equal(2u, videos.Total);
            Assert.True(videos.Items[0].IsDir);
            var video = Assert.IsType<NcaDirectoryVideoMetadata>(videos.Items[1].Meta);
            Assert.Equal(("0:00:05", 320u, 9L), (video.Duration, video.Width, video.Size));

            NcaDirectoryList pictures = NcaJsonSerializer.DeserializeDirectory(
                "{\"type\":\"Pictures\",\"total\":1,\"items\":[{\"name\":\"a.jpg\",\"path\":\"/\",\"is_dir\":false,\"meta\":{\"width\":0,\"height\":4}}]}");
            Assert.IsType<NcaDirectoryPictureMetadata>(pictures.Items[0].Meta);
            Assert.False(NcaServiceHelper.IsValidDirectoryListItem(pictures.Items[0]));

            Assert.Empty(NcaJsonSerializer.DeserializeDirectory("{\"type\":\"Pictures\",\"total\":0,\"items\":[]}").Items);
            Assert.ThrowsAny<Exception>(() => NcaJsonSerializer.DeserializeDirectory("{\"type\":\"Pictures\",\"items\":[{\"name\":\"a.jpg\"}]}"));
        }

        [Fact]
        public async Task MalformedNotificationsAreRejectedOrIgnored()
        {
            var helper = new NcaServiceHelper();

            await Assert.ThrowsAsync<NotSupportedException>(() => helper.NotificationHandler("{\"id\":1,\"type\":\"media.music\",\"status\":\"NEW\"}\r\n", "phone"));
            await Assert.ThrowsAnyAsync<Exception>(() => helper.NotificationHandler("{\"id\":1,\"type\":", "phone"));
            helper.DeviceNotificationHandler("{\"type\":");
            helper.DeviceNotificationHandler("{\"type\":\"media.pictures\"}");
        }

        [Fact]
        public async Task BatchEnumeratorKeepsBatchesLargerThanItsSizeAndStopsAfterAShortOne()
        {
            var ranges = new List<(int, int)>();
            var enumerator = new AsyncBatchEnumerator<string, int, int>(10)
            {
                BatchInitializer = async (input, start, end) =>
                {
                    ranges.Add((start, end));
                    await Task.Yield();
                    return start == 0 ? Enumerable.Range(0, 13) : start == 10 ? Enumerable.Range(13, 2) : Enumerable.Empty<int>();
                },
                CurrentGetter = i => i,
            };
            await enumerator.Initialize("album");

            var items = new List<int>();
            foreach (Task<int> item in enumerator)
            {
                items.Add(await item);
            }

            Assert.Equal(Enumerable.Range(0, 15), items);
            Assert.Equal(new[] { (0, 9), (10, 19) }, ranges);
        }
    }
}
