using System;
using System.IO;
using OnlineServices;
using Xunit;

// The sources share process-wide settings (environment variables) and static state: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The online services stand-in, started once on a free port for the tests of the online sources, serving a
    /// temporary folder: a photo at the top, two albums (Camera Roll: two photos and a video; Holiday: a photo) and a
    /// folder of albums (Trips, holding Paris: a photo). The apps of the sources are registered.
    /// </summary>
    public sealed class OnlineServicesFixture : IDisposable
    {
        /// <summary>
        /// Every file gets a fixed UTC write time, so the dates the tests check do not depend on
        /// when the fixture runs.
        /// </summary>
        public OnlineServicesFixture()
        {
            Folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(Folder, "Camera Roll"));
            Directory.CreateDirectory(Path.Combine(Folder, "Holiday"));
            Directory.CreateDirectory(Path.Combine(Folder, "Trips", "Paris"));
            WriteFile("Portrait.jpg", TestJpeg.Build(width: 300, height: 400), new DateTime(2014, 4, 1, 8, 0, 0, DateTimeKind.Utc));
            // The photo carries camera and position data, so the tests can check those fields on
            // the listed items.
            WriteFile("Camera Roll/WP_001.jpg", TestJpeg.Build(width: 640, height: 480, make: "Nokia", model: "Lumia 1020", latitude: 60.17, longitude: 24.94),
                new DateTime(2014, 5, 3, 10, 0, 0, DateTimeKind.Utc));
            WriteFile("Camera Roll/WP_002.jpg", TestJpeg.Build(width: 480, height: 640), new DateTime(2014, 5, 3, 11, 0, 0, DateTimeKind.Utc));
            WriteFile("Camera Roll/WP_003.mp4", TestMp4.Build(seconds: 5, width: 320, height: 240), new DateTime(2014, 5, 3, 12, 0, 0, DateTimeKind.Utc));
            WriteFile("Holiday/Beach.jpg", TestJpeg.Build(width: 800, height: 600), new DateTime(2014, 7, 1, 9, 0, 0, DateTimeKind.Utc));
            WriteFile("Trips/Paris/Eiffel.jpg", TestJpeg.Build(width: 600, height: 800), new DateTime(2014, 9, 1, 9, 0, 0, DateTimeKind.Utc));

            Server = new OnlineServicesServer(Folder);
            // The key and secret pairs registered here are the credentials the source tests sign
            // in with.
            Server.RegisterApp(FlickrKey, FlickrSecret);
            Server.RegisterApp(GoogleKey, GoogleSecret);
            Server.RegisterApp(FacebookAppId, FacebookSecret);
            Server.Start();
            // Dispose clears this variable again, so nothing run later reaches a server that has
            // stopped.
            Environment.SetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL", Server.BaseUrl);
        }

        public const string FlickrKey = "flickr-app-key";
        public const string FlickrSecret = "flickr-app-secret";
        public const string GoogleKey = "google-client-id";
        public const string GoogleSecret = "google-client-secret";
        public const string FacebookAppId = "facebook-app-id";
        public const string FacebookSecret = "facebook-app-secret";

        public string Folder { get; }

        public OnlineServicesServer Server { get; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL", null);
            Server.Dispose();
            Directory.Delete(Folder, true);
        }

        private void WriteFile(string name, byte[] content, DateTime written)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, content);
            // Set after writing, because the write itself updates the last write time.
            File.SetLastWriteTimeUtc(path, written);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("OnlineServices")] share one fixture instance, so the server
    /// and its files are created only once.
    /// </summary>
    [CollectionDefinition("OnlineServices")]
    public sealed class OnlineServicesCollection : ICollectionFixture<OnlineServicesFixture>
    {
    }
}
