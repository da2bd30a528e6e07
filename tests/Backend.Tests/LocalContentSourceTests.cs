/*
 * Runs LocalContentSource over a temporary pictures folder. The constructor fills it with a Camera
 * Roll folder holding a photo and a video, a loose photo and a text file, then points
 * XDG_PICTURES_DIR at it. Dispose restores the previous value and deletes the folder. xUnit
 * creates a new instance for each test, so each test starts from a fresh tree. One test checks the
 * listing and the fields read from the files; the other checks change events while the source
 * watches the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Sources.Local;
using Xunit;

namespace Backend.Tests
{
    public class LocalContentSourceTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the unique temporary folder
        /// exists when the files are written.
        /// </summary>
        private readonly string m_pictures = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Saved so Dispose can restore it; if it was unset this is null, and restoring null
        /// removes the variable again.
        /// </summary>
        private readonly string m_previousSetting = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");

        public LocalContentSourceTests()
        {
            Directory.CreateDirectory(Path.Combine(m_pictures, "Camera Roll"));
            // The EXIF values written here are the ones the listing test reads back.
            File.WriteAllBytes(Path.Combine(m_pictures, "Camera Roll", "WP_001.jpg"), TestJpeg.Build(width: 640, height: 480,
                make: "Nokia", model: "Lumia 1020", latitude: 60.17, longitude: -24.94, taken: "2014:05:03 10:00:00"));
            File.WriteAllBytes(Path.Combine(m_pictures, "Camera Roll", "WP_002.mp4"), TestMp4.Build(seconds: 7, width: 320, height: 240));
            File.WriteAllBytes(Path.Combine(m_pictures, "Saved.jpg"), TestJpeg.Build());
            // Not media, so it must not appear in the listing.
            File.WriteAllText(Path.Combine(m_pictures, "notes.txt"), "not media");
            // The variable is process-wide, which is why Dispose puts the old value back.
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", m_pictures);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", m_previousSetting);
            Directory.Delete(m_pictures, true);
        }

        [Fact]
        public async Task ListsThePicturesLibraryWithTheFieldsItsFilesHold()
        {
            IMetadataSource source = new LocalContentSource();
            // The local source is available before any sign-in, and LoginAsync still succeeds.
            Assert.True(source.IsAvailable);
            Assert.True(await source.LoginAsync());

            Album library = await source.GetRootAlbum();
            List<Media> root = await library.GetChildren(false, false);
            // Folders come before files, titles drop the extension, and notes.txt is left out.
            Assert.Equal(new[] { "Camera Roll", "Saved" }, root.Select(m => m.Title));
            // The library holds two entries (Camera Roll and Saved), and so does Camera Roll.
            Assert.Equal((2, 2), (library.Count, root[0].Count));
            List<Media> cameraRoll = await ((Album)root[0]).GetChildren(false, false);
            Item photo = Assert.IsType<Item>(cameraRoll[0]);
            Assert.Equal(("WP_001.jpg", 640u, 480u, "Nokia", "Lumia 1020"), (photo.FileName, photo.Width, photo.Height, photo.CameraManufacturer, photo.CameraModel));
            // Rounded to four places because coordinates stored in EXIF need not read back
            // exactly.
            Assert.Equal((60.17, -24.94), (Math.Round(photo.Latitude.Value, 4), Math.Round(photo.Longitude.Value, 4)));
            // Taken comes from the EXIF date string and is compared as a local-kind value.
            Assert.Equal(new DateTime(2014, 5, 3, 10, 0, 0), photo.Taken);
            Assert.Equal((ulong)new FileInfo(photo.Path).Length, photo.FileSize);
            Video video = Assert.IsType<Video>(cameraRoll[1]);
            // Expected bitrate is file bits over the 7-second duration; for example, a 7000-byte
            // file gives 7000 × 8 / 7 = 8000.
            Assert.Equal((TimeSpan.FromSeconds(7), 320u, (uint)(new FileInfo(video.Path).Length * 8 / 7)), (video.Duration, video.Width, video.Bitrate));

            // Offset 1 with a count of 1 returns only the second entry.
            List<Media> secondPage = await ((Album)root[0]).GetChildren(false, false, startOffset: 1, itemCount: 1);
            Assert.Equal(new[] { "WP_002" }, secondPage.Select(m => m.Title));
        }

        [Fact]
        public async Task ReportsAddedAndDeletedFilesWhileChecking()
        {
            var source = new LocalContentSource();
            // Unbounded, so TryWrite in the handler never fails and events queue until the test
            // reads them.
            var changes = Channel.CreateUnbounded<MetadataChanges>();
            source.MetadataChanged += (s, e) =>
            {
                // Each event carries a batch of changes; they are queued one by one.
                foreach (MetadataChanges change in e.Args)
                {
                    changes.Writer.TryWrite(change);
                }
            };

            await source.StartChecking();
            Assert.True(source.IsChecking);
            File.WriteAllBytes(Path.Combine(m_pictures, "Camera Roll", "WP_003.jpg"), TestJpeg.Build(width: 10, height: 20));
            // The 10-second token bounds the wait; if no event arrives, ReadAsync throws and the
            // test fails.
            MetadataChanges added = await changes.Reader.ReadAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
            Assert.Equal((ChangeType.Added, "Camera Roll"), (added.Change, added.ParentAlbum.Title));
            // The added item's width is read from the new file.
            Assert.Equal(10u, Assert.IsType<Item>(Assert.Single(added.ChangedMetadata)).Width);

            File.Delete(Path.Combine(m_pictures, "Saved.jpg"));
            MetadataChanges deleted = await changes.Reader.ReadAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
            // The deletion report carries the removed file's name.
            Assert.Equal((ChangeType.Deleted, "Saved.jpg"), (deleted.Change, ((Item)Assert.Single(deleted.ChangedMetadata)).FileName));

            source.StopChecking();
            Assert.False(source.IsChecking);
            File.WriteAllBytes(Path.Combine(m_pictures, "WP_004.jpg"), TestJpeg.Build());
            // Waits a second after stopping; no change may have been queued for the file written
            // after StopChecking.
            await Task.Delay(1000);
            Assert.False(changes.Reader.TryRead(out _));
        }
    }
}
