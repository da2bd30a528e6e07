/*
 * Exercises the SkyDrive metadata source against the shared OnlineServices fixture, whose Server
 * logs every request path and whose Folder holds the files it serves. Most tests start from
 * SignedIn, which signs a fresh source in. A sign-in carries over to new SkyDriveSource instances,
 * so the first test signs out before checking that initialization fails without a session. The
 * tests cover album listing, paging and events, file counting, sign-out and the access queue's
 * retry count. Where the source's own results can't show something, they count matching paths in
 * the fixture's request log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Live;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.SkyDrive;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture instance and never run in parallel with each
    /// other. That matters here because sign-in state carries over from test to test.
    /// </summary>
    [Collection("OnlineServices")]
    public class SkyDriveSourceTests
    {
        private readonly OnlineServicesFixture m_services;

        public SkyDriveSourceTests(OnlineServicesFixture services)
        {
            m_services = services;
        }

        /// <summary>
        /// The login result is asserted so that a failed sign-in stops the test here, not at a
        /// later and less clear call.
        /// </summary>
        private static async Task<IMetadataSource> SignedIn()
        {
            IMetadataSource source = new SkyDriveSource();
            Assert.True(await source.LoginAsync());
            return source;
        }

        [Fact]
        public async Task SignsInWithTheSignInPageThenSilently()
        {
            IMetadataSource source = new SkyDriveSource();
            await source.LogoutAsync();

            Assert.False(await source.InitializeAsync());
            Assert.False(source.IsAvailable);
            Assert.True(await source.LoginAsync());
            Assert.True(source.IsAvailable);
            Assert.Equal(Environment.UserName, source.CurrentAccountName);
            // The authorize request in the fixture log shows the sign-in page was used. The fresh
            // instance below must then initialize from the kept session without it.
            Assert.Contains(m_services.Server.Requests, r => r.StartsWith("/oauth20_authorize.srf?client_id="));

            Assert.True(await new SkyDriveSource().InitializeAsync());
        }

        [Fact]
        public async Task GetsTheRootAlbumTheRootAlbumsAndTheCameraRoll()
        {
            IMetadataSource source = await SignedIn();

            Album root = await source.GetRootAlbum();
            // The root's count of 4 matches the total that GetFilesCount is expected to report in
            // CountsTheFiles.
            Assert.Equal(("SkyDrive", 4, SourceType.SkyDrive), (root.Title, root.Count, root.Source));
            List<Album> albums = await source.GetRootAlbums();
            Assert.Equal(new[] { "Camera Roll", "Holiday", "Paris" }, albums.Select(a => a.Title));
            Album cameraRoll = await source.GetCameraRoll();
            Assert.Equal(("Camera Roll", 3, root.ID), (cameraRoll.Title, cameraRoll.Count, cameraRoll.ParentId));
        }

        [Fact]
        public async Task ListsAnAlbumsChildrenPageByPage()
        {
            IMetadataSource source = await SignedIn();
            Album cameraRoll = await source.GetCameraRoll();
            var reported = new List<int>();
            // The handler records each count the source reports while listing. The single entry 3
            // checked below matches the three camera-roll files.
            source.GetChildFilesChanged += (s, e) => reported.Add(e.Args);

            List<Media> children = await cameraRoll.GetChildren(false, false);
            Assert.Equal(new[] { "WP_001.jpg", "WP_002.jpg", "WP_003.mp4" }, children.Select(c => c.Title));
            Item photo = (Item)children[0];
            Assert.IsNotType<Video>(photo);
            Assert.Equal((640u, 480u, cameraRoll.ID), (photo.Width, photo.Height, photo.ParentId));
            Assert.Equal((ulong)new System.IO.FileInfo(System.IO.Path.Combine(m_services.Folder, "Camera Roll", "WP_001.jpg")).Length, photo.FileSize);
            Assert.Equal(new DateTime(2014, 5, 3, 10, 0, 0, DateTimeKind.Utc), photo.LastModified.ToUniversalTime());
            Assert.EndsWith("/content", photo.Path);
            Assert.Equal(photo.Path, photo.SmallThumbnailPath);
            Video video = Assert.IsType<Video>(children[2]);
            Assert.Equal((320u, 240u), (video.Width, video.Height));
            // The month is written as an unpadded number followed by the year: a video created in
            // May 2014 gives /Camera Roll/5 2014/WP_003.mp4. The expected checksum is the
            // uppercase hex MD5 of that path's UTF-8 bytes.
            string destination = "/Camera Roll/" + video.Created.Month + " " + video.Created.Year + "/WP_003.mp4";
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(destination))), video.Checksum);
            Assert.Equal(new[] { 3 }, reported);

            List<Media> newestFirst = await cameraRoll.GetChildren(true, false);
            Assert.Equal("WP_003.mp4", newestFirst[0].Title);
            // Offset 2 with room for 2 returns only one item, because the album holds just three.
            List<Media> secondPage = await cameraRoll.GetChildren(false, false, startOffset: 2, itemCount: 2);
            Assert.Equal(new[] { "WP_003.mp4" }, secondPage.Select(c => c.Title));
            List<Media> onlyAlbums = await (await source.GetRootAlbum()).GetChildren(false, true);
            // The titles are sorted before comparing, so the order of the album-only listing is
            // left unchecked.
            Assert.Equal(new[] { "Camera Roll", "Holiday", "Trips" }, onlyAlbums.Select(c => c.Title).OrderBy(t => t));
        }

        [Fact]
        public async Task CountsTheFiles()
        {
            IMetadataSource source = await SignedIn();

            Assert.Equal(4, await source.GetFilesCount());
        }

        [Fact]
        public async Task SignOutMakesTheCallsRefuse()
        {
            IMetadataSource source = await SignedIn();

            Assert.True(await source.LogoutAsync());
            Assert.False(source.IsAvailable);
            // After sign-out, calls are expected to throw rather than return empty results, and a
            // new instance must not find a session.
            await Assert.ThrowsAsync<InvalidOperationException>(() => source.GetRootAlbum());
            Assert.False(await new SkyDriveSource().InitializeAsync());
        }

        [Fact]
        public async Task TheQueueRetriesAnErrorReplyTwiceThenThrows()
        {
            // Only the sign-in is wanted here; the returned source is discarded, and the queue
            // comes from the shared SkyDriveAccessBehavior.Instance.
            await SignedIn();
            SkyDriveAccessQueue queue = SkyDriveAccessBehavior.Instance.Queue;

            var error = await Assert.ThrowsAsync<LiveConnectException>(() => queue.GetAsync("file.bWlzc2luZw/", CancellationToken.None));
            Assert.Equal("resource_not_found", error.ErrorCode);
            // Three requests for the one path means a first attempt plus two retries before the
            // error reaches the caller.
            Assert.Equal(3, m_services.Server.Requests.Count(r => r == "/v5.0/file.bWlzc2luZw/"));
        }
    }
}
