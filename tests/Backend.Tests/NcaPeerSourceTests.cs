/*
 * Drives the NCA companion source end to end against an emulated phone whose media are a temporary
 * folder named by NCA_PHONE_FOLDER. The test starts the service, waits for the phone to appear,
 * pairs it and browses it. It then follows added and deleted files, restarts the service while
 * listening, unpairs, and stops. Service events feed TaskCompletionSources and unbounded channels,
 * and Next reads from those channels, so the steps run in a fixed order and any wait fails after
 * 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Sources.Nca;
using Xunit;

namespace Backend.Tests
{
    public class NcaPeerSourceTests : IDisposable
    {
        /// <summary>
        /// Bounds every wait on an event, so a missing event fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        private readonly string m_phoneFolder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(m_phoneFolder, true);
        }

        /// <summary>
        /// Reads in order and drops each non-matching item for good. The one token covers the whole
        /// search, so it throws OperationCanceledException once Timeout has elapsed in total.
        /// </summary>
        private static async Task<T> Next<T>(Channel<T> channel, Func<T, bool> wanted)
        {
            using (var cancel = new CancellationTokenSource(Timeout))
            {
                while (true)
                {
                    T item = await channel.Reader.ReadAsync(cancel.Token);
                    if (wanted(item))
                    {
                        return item;
                    }
                }
            }
        }

        [Fact]
        public async Task StartsFindsPairsBrowsesFollowsAndStopsAPhone()
        {
            // The folder holds a subfolder with a photo and a 5-second video, a top-level photo,
            // and a text file that must not show up as media.
            Directory.CreateDirectory(Path.Combine(m_phoneFolder, "Camera Roll"));
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "Camera Roll", "WP_001.jpg"), TestJpeg.Build());
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "Camera Roll", "WP_002.mp4"), TestMp4.Build(seconds: 5));
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "Saved.jpg"), TestJpeg.Build());
            File.WriteAllText(Path.Combine(m_phoneFolder, "notes.txt"), "not media");
            // Set before the source is obtained and started.
            Environment.SetEnvironmentVariable("NCA_PHONE_FOLDER", m_phoneFolder);

            var service = (NcaPeerSource)MetadataSourceFactory.GetSource(SourceType.NcaCompanion, null);
            // TrySetResult tolerates events that fire more than once; all handlers are attached
            // before LoginAsync so that no early event is missed.
            var started = new TaskCompletionSource<ProximityArgs>();
            var stopped = new TaskCompletionSource<bool>();
            var devices = Channel.CreateUnbounded<(IMetadataSource Phone, NcaDeviceStatusChangeArgs Status)>();
            service.OnNcaServiceStarted += (s, e) => started.TrySetResult(e.Args);
            // The lambda captures the variable stopped, not its current value, so the reassignment
            // further down redirects this handler.
            service.OnNcaServiceStopped += (s, e) => stopped.TrySetResult(true);
            // The sender is the phone's own source, not the service.
            service.OnNcaDeviceStatusChangeEvent += (s, e) => devices.Writer.TryWrite(((IMetadataSource)s, e.Args));

            // start: the service runs and a phone appears
            Assert.True(await service.LoginAsync());
            ProximityArgs proximity = await started.Task.WaitAsync(Timeout);
            Assert.Equal(("Nokia Studio", "9000"), (proximity.TabletName, proximity.LocalPort));
            // Status changes for other devices are skipped.
            var (phone, status) = await Next(devices, d => d.Status.DeviceName == "Lumia (emulated)");
            Assert.True(phone.IsAvailable);
            Assert.Equal(SourceType.NcaCompanion, phone.SourceType);
            // A phone that has just been found is not yet paired.
            Assert.NotEqual("paired", status.PairingStatus);

            // pair
            Assert.True(await phone.LoginAsync());
            // Pairing is confirmed by a later status change for the same phone.
            await Next(devices, d => d.Phone == phone && d.Status.PairingStatus == "paired");
            new NcaServiceHelper(null, (NcaPeerSource)phone);

            // browse: folders once, photos and videos with their names, dates and sizes
            Album root = await phone.GetRootAlbum();
            List<Media> top = await root.GetChildren(false, false);
            Assert.Equal(new[] { "Camera Roll" }, top.OfType<Album>().Select(a => a.Title));
            // The text file is absent, and the subfolder appears once, as an album.
            Assert.Equal(new[] { "Saved.jpg" }, top.OfType<Item>().Select(i => i.FileName));
            List<Media> cameraRoll = await top.OfType<Album>().Single().GetChildren(false, false);
            Item photo = cameraRoll.OfType<Item>().Single(i => !(i is Video));
            Video video = cameraRoll.OfType<Video>().Single();
            var photoFile = new System.IO.FileInfo(Path.Combine(m_phoneFolder, "Camera Roll", "WP_001.jpg"));
            Assert.Equal(("WP_001.jpg", (ulong)photoFile.Length, 1u), (photo.FileName, photo.FileSize, photo.Width));
            // Both are formatted with "s", which drops fractions of a second.
            Assert.Equal(photoFile.LastWriteTime.ToString("s"), photo.Created.ToString("s"));
            // The path places the folder under /fs/Pictures and encodes the space as %20.
            Assert.EndsWith("/fs/Pictures/Camera%20Roll/WP_001.jpg", photo.Path);
            Assert.Equal(("WP_002.mp4", TimeSpan.FromSeconds(5), 320u), (video.FileName, video.Duration, video.Width));

            // follow the phone's media: an added file (after a .png, which the source doesn't take) and a deleted one
            var changes = Channel.CreateUnbounded<MetadataChanges>();
            // Pushes every change into one channel; the same handler is attached again to the
            // phone that comes back after the restart.
            EventHandler<EventArgs<IEnumerable<MetadataChanges>>> follow = (s, e) =>
            {
                foreach (MetadataChanges change in e.Args)
                {
                    changes.Writer.TryWrite(change);
                }
            };
            phone.MetadataChanged += follow;
            phone.ListenMediaEvents();
            // Waits before touching files so that listening has begun.
            await Task.Delay(1000);
            byte[] pngHeader = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 1, 0, 0, 0, 1 };
            // Written under a .png name, which must not produce a change holding a null entry.
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "Camera Roll", "WP_003.png"), pngHeader);
            await Task.Delay(1000);
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "Camera Roll", "WP_003.jpg"), TestJpeg.Build());
            MetadataChanges added = await Next(changes, c =>
            {
                // Every change read before WP_003.jpg arrives is checked for null entries.
                Assert.DoesNotContain(null, c.ChangedMetadata);
                return c.ChangedMetadata.OfType<Item>().Any(i => i.FileName == "WP_003.jpg");
            });
            Assert.Equal(ChangeType.Added, added.Change);
            File.Delete(Path.Combine(m_phoneFolder, "Saved.jpg"));
            // A deletion carries the item of the removed file.
            MetadataChanges deleted = await Next(changes, c => c.ChangedMetadata.OfType<Item>().Any(i => i.FileName == "Saved.jpg"));
            Assert.Equal(ChangeType.Deleted, deleted.Change);
            phone.CancelListenMediaEvents();

            // stopped while following the phone and started again, it follows the phone again
            phone.ListenMediaEvents();
            service.StopNca();
            Assert.True(await stopped.Task.WaitAsync(Timeout));
            // The first task has completed; this replaces it, and the handler above sees the new
            // one through the captured variable.
            stopped = new TaskCompletionSource<bool>();
            Assert.True(await service.LoginAsync());
            (phone, _) = await Next(devices, d => d.Status.DeviceName == "Lumia (emulated)" && d.Phone != phone);
            Assert.True(await phone.LoginAsync());
            await Next(devices, d => d.Phone == phone && d.Status.PairingStatus == "paired");
            phone.MetadataChanged += follow;
            phone.ListenMediaEvents();
            await Task.Delay(1000);
            File.WriteAllBytes(Path.Combine(m_phoneFolder, "WP_004.jpg"), TestJpeg.Build());
            await Next(changes, c => c.ChangedMetadata.OfType<Item>().Any(i => i.FileName == "WP_004.jpg"));
            phone.CancelListenMediaEvents();

            // unpair, then stop
            Assert.True(await phone.LogoutAsync());
            // Signing out of the phone is reported as a "rejected" pairing status.
            await Next(devices, d => d.Phone == phone && d.Status.PairingStatus == "rejected");
            service.StopNca();
            Assert.True(await stopped.Task.WaitAsync(Timeout));
        }
    }
}
