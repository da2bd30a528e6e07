/*
 * Tests the Picasa source against the shared online services fixture: sign-in, silent refresh of
 * an expired saved token, album and photo listing with their fields, sign-out, and a refused
 * refresh. Saved credentials sit in a CredentialsVault under one resource name. Every PicasaSource
 * instance reads that entry, so tests set up their case by logging out or by rewriting the saved
 * token. The fixture's server also counts requests, which lets a test see how many token calls a
 * step made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nokia.MetadataProvider;
using Nokia.MetadataProvider.Credentials;
using Nokia.MetadataProvider.Metadata;
using Nokia.MetadataProvider.Sources.Picasa;
using Xunit;

namespace Backend.Tests
{
    [Collection("OnlineServices")]
    public class PicasaSourceTests
    {
        private const string VaultResource = "NokiaStudioPicasaCredentials";
        /// <summary>
        /// These match the app registered in the fixture's server.
        /// </summary>
        private static readonly SourceCredentials Credentials = new SourceCredentials { ApiKey = OnlineServicesFixture.GoogleKey, AppSecret = OnlineServicesFixture.GoogleSecret };
        private readonly OnlineServicesFixture m_services;

        public PicasaSourceTests(OnlineServicesFixture services)
        {
            m_services = services;
        }

        private static async Task<IMetadataSource> SignedIn()
        {
            IMetadataSource source = new PicasaSource(Credentials);
            Assert.True(await source.LoginAsync());
            return source;
        }

        /// <summary>Makes the saved access token one that expired an hour ago, with the refresh token given.</summary>
        private static void ExpireSavedToken(string refreshToken = null)
        {
            var vault = new CredentialsVault();
            Credential saved = vault.Retrieve(VaultResource);
            // A null argument keeps the saved refresh token, and slot 3 receives a time in the
            // past.
            saved.Tokens[1] = refreshToken ?? saved.Tokens[1];
            saved.Tokens[3] = DateTime.UtcNow.AddHours(-2).ToString();
            vault.Save(VaultResource, saved);
        }

        [Fact]
        public async Task SignsInThenSilentlyRefreshingAnExpiredToken()
        {
            IMetadataSource source = new PicasaSource(Credentials);
            // Logging out first clears any credentials saved by an earlier test.
            await source.LogoutAsync();

            // With nothing saved, silent initialization fails.
            Assert.False(await source.InitializeAsync());
            Assert.True(await source.LoginAsync());
            Assert.Equal((Environment.UserName, "100000000000000000001", true), (source.CurrentAccountName, source.ID, source.IsAvailable));

            ExpireSavedToken();
            // Token calls are counted before and after, so that exactly one refresh is observed.
            int tokenRequests = m_services.Server.Requests.Count(r => r == "/o/oauth2/token");
            IMetadataSource again = new PicasaSource(Credentials);
            Assert.True(await again.InitializeAsync());
            Assert.Equal(tokenRequests + 1, m_services.Server.Requests.Count(r => r == "/o/oauth2/token"));
            // The refreshed token is usable for listing.
            Assert.NotEmpty(await (await again.GetRootAlbum()).GetChildren(false, false));
        }

        [Fact]
        public async Task ListsTheAlbumsAndAnAlbumsPhotosWithTheirFields()
        {
            IMetadataSource source = await SignedIn();
            var reported = new List<int>();
            // The handler records the child-file counts the source reports while listing.
            source.GetChildFilesChanged += (s, e) => reported.Add(e.Args);

            List<Media> albums = await (await source.GetRootAlbum()).GetChildren(false, false);
            // Paris, nested in Trips, is listed at the root while Trips is not, and the top-level
            // photo is not an album.
            Assert.Equal(new[] { "Camera Roll", "Holiday", "Paris" }, albums.Select(a => a.Title));
            Album cameraRoll = Assert.IsType<Album>(albums[0]);
            Assert.Equal(SourceType.Picasa, cameraRoll.Source);

            List<Media> photos = await cameraRoll.GetChildren(false, false);
            // The video in the album is not listed.
            Assert.Equal(new[] { "WP_001.jpg", "WP_002.jpg" }, photos.Select(p => p.Title));
            // One report, with 2, covering the album's two photos.
            Assert.Equal(new[] { 2 }, reported);
            Item photo = Assert.IsType<Item>(photos[0]);
            Assert.Equal((640u, 480u, "Nokia", "Lumia 1020"), (photo.Width, photo.Height, photo.CameraManufacturer, photo.CameraModel));
            // The coordinates are compared to 4 decimal places.
            Assert.Equal(60.17, photo.Latitude.Value, 4);
            Assert.Equal(24.94, photo.Longitude.Value, 4);
            Assert.Equal(new DateTime(2014, 5, 3, 10, 0, 0, DateTimeKind.Utc), photo.LastModified.ToUniversalTime());
            Assert.Equal(photo.LastModified, photo.Taken);
            Assert.True(photo.FileSize > 0);
            Assert.Contains("/picasa/file/", photo.Path);
            // The thumbnails differ only in the s parameter, 288 for small and 720 for large.
            Assert.EndsWith("?s=288", photo.SmallThumbnailPath);
            Assert.EndsWith("?s=720", photo.LargeThumbnailPath);
        }

        [Fact]
        public async Task SignOutForgetsTheCredentials()
        {
            IMetadataSource source = await SignedIn();

            // Signing out clears the saved credentials, so the new instance below can't initialize
            // silently.
            Assert.True(await source.LogoutAsync());
            Assert.False(source.IsAvailable);
            // A source that has signed out refuses to list.
            await Assert.ThrowsAsync<InvalidOperationException>(() => source.GetRootAlbum());
            Assert.False(await new PicasaSource(Credentials).InitializeAsync());
        }

        [Fact]
        public async Task ARefusedRefreshMakesSilentSignInFail()
        {
            await SignedIn();

            // The saved refresh token is replaced by one that the server never issued, so the
            // refresh is refused.
            ExpireSavedToken("revoked");
            IMetadataSource source = new PicasaSource(Credentials);
            Assert.False(await source.InitializeAsync());
            Assert.False(source.IsAvailable);
        }
    }
}
