/*
 * Tests the Facebook metadata source against the shared OnlineServices fixture, whose server
 * records each request path so tests can assert which endpoints were called. Most tests start from
 * SignedIn, which builds a source and requires LoginAsync to succeed. Tests that need a clean
 * start call LogoutAsync first, so no stored token lets InitializeAsync succeed early. Persistence
 * is checked by building a second FacebookSource with the same credentials: its InitializeAsync
 * result shows whether a usable stored token remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Credentials;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Facebook;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Being in the OnlineServices collection makes xUnit share one fixture instance with the other
    /// classes in that collection and run them one after another, so the recorded requests and
    /// stored tokens are not touched concurrently.
    /// </summary>
    [Collection("OnlineServices")]
    public class FacebookSourceTests
    {
        /// <summary>
        /// Static, so every source built here, including the second instances that test silent
        /// sign-in, uses the same app id and secret.
        /// </summary>
        private static readonly SourceCredentials Credentials = new SourceCredentials { AppId = OnlineServicesFixture.FacebookAppId, AppSecret = OnlineServicesFixture.FacebookSecret };
        private readonly OnlineServicesFixture m_services;

        public FacebookSourceTests(OnlineServicesFixture services)
        {
            m_services = services;
        }

        /// <summary>
        /// Asserting on LoginAsync here makes a failed sign-in fail the test at this point, not
        /// later at GetRootAlbum.
        /// </summary>
        private static async Task<IMetadataSource> SignedIn()
        {
            IMetadataSource source = new FacebookSource(Credentials);
            Assert.True(await source.LoginAsync());
            return source;
        }

        [Fact]
        public async Task SignsInWithTheLoginDialogThenSilently()
        {
            IMetadataSource source = new FacebookSource(Credentials);
            // Clears any token left by an earlier test, so the InitializeAsync call below has
            // nothing to restore and must return false.
            await source.LogoutAsync();

            Assert.False(await source.InitializeAsync());
            Assert.True(await source.LoginAsync());
            // Compares three values in one assertion: the account name is expected to be the local
            // user name, and the ID is the one the fixture's server hands out.
            Assert.Equal((Environment.UserName, "100000000000001", true), (source.CurrentAccountName, source.ID, source.IsAvailable));
            // Interactive sign-in must have opened the OAuth dialog with the app id and then
            // exchanged the token with the fb_exchange_token grant.
            Assert.Contains(m_services.Server.Requests, r => r.StartsWith("/dialog/oauth?client_id=facebook-app-id"));
            Assert.Contains(m_services.Server.Requests, r => r.StartsWith("/oauth/access_token?grant_type=fb_exchange_token"));

            // A fresh instance with the same credentials signs in silently from the stored token.
            Assert.True(await new FacebookSource(Credentials).InitializeAsync());
        }

        [Fact]
        public async Task TheRootHoldsTheAlbumsThenTheVideos()
        {
            IMetadataSource source = await SignedIn();
            var reported = new List<int>();
            // Subscribed before listing, so the count reported during GetChildren is captured.
            source.GetChildFilesChanged += (s, e) => reported.Add(e.Args);

            List<Media> root = await (await source.GetRootAlbum()).GetChildren(false, false);
            Assert.Equal(new[] { "Camera Roll", "Holiday", "Paris", "WP_003.mp4" }, root.Select(m => m.Title));
            // A single report of 4, matching the four root children.
            Assert.Equal(new[] { 4 }, reported);
            Album cameraRoll = Assert.IsType<Album>(root[0]);
            // Camera Roll's Count of 2 matches the two photos the paging test lists.
            Assert.Equal((2, SourceType.Facebook), (cameraRoll.Count, cameraRoll.Source));
            Video video = Assert.IsType<Video>(root[3]);
            Assert.Equal((TimeSpan.FromSeconds(5), 320u, 240u), (video.Duration, video.Width, video.Height));
            // The video's playable path points at the fixture's /facebook/file/ route.
            Assert.Contains("/facebook/file/", video.Path);
        }

        [Fact]
        public async Task AnAlbumsPhotosComePageByPage()
        {
            IMetadataSource source = await SignedIn();
            Album cameraRoll = (await (await source.GetRootAlbum()).GetChildren(false, true)).OfType<Album>().First();

            // A chunk size of 1 forces one photo per request, so reaching the second photo needs a
            // follow-up request with an after cursor, which the next assertion looks for.
            List<Media> photos = await cameraRoll.GetChildren(false, false, chunksize: 1);
            Assert.Equal(new[] { "WP_001.jpg", "WP_002.jpg" }, photos.Select(p => p.Title));
            Assert.Contains(m_services.Server.Requests, r => r.Contains("/photos?limit=1&after="));
            Item photo = Assert.IsType<Item>(photos[0]);
            Assert.Equal((640u, 480u), (photo.Width, photo.Height));
            // Converted to UTC so the check does not depend on the machine's time zone.
            Assert.Equal(new DateTime(2014, 5, 3, 10, 0, 0, DateTimeKind.Utc), photo.LastModified.ToUniversalTime());
            // The small thumbnail uses the same URL as the photo itself.
            Assert.Equal(photo.Path, photo.SmallThumbnailPath);
        }

        [Fact]
        public async Task SignOutGoesThroughTheLogoutPageAndForgetsTheToken()
        {
            IMetadataSource source = await SignedIn();

            Assert.True(await source.LogoutAsync());
            Assert.False(source.IsAvailable);
            Assert.Contains(m_services.Server.Requests, r => r.StartsWith("/logout.php?next="));
            // After sign-out, browsing throws InvalidOperationException instead of returning
            // content.
            await Assert.ThrowsAsync<InvalidOperationException>(() => source.GetRootAlbum());
            // A fresh source cannot initialize, which shows the token was removed from storage,
            // not just from this instance.
            Assert.False(await new FacebookSource(Credentials).InitializeAsync());
        }

        [Fact]
        public async Task AnUnknownTokenFailsTheSignIn()
        {
            IMetadataSource source = new FacebookSource(Credentials);
            await source.LogoutAsync();
            // Stores a token the server does not know under the vault name this test expects the
            // source to read, so InitializeAsync finds a token but the sign-in is rejected.
            new CredentialsVault().Save("NokiaStudioFacebookCredentials", new Credential { UserName = "someone", Tokens = { "not-a-token" } });

            Assert.False(await source.InitializeAsync());
            Assert.False(source.IsAvailable);
        }
    }
}
