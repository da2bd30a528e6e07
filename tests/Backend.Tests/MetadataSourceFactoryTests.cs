/*
 * Checks that MetadataSourceFactory hands out a source reporting the requested type, and that a
 * second call returns the very same instance. The constructor points XDG_PICTURES_DIR at a fresh
 * temporary folder. Dispose restores the earlier value and deletes the folder, and xUnit runs each
 * theory case on a new instance, so each case sets up and tears down in this way.
 */
using System;
using System.IO;
using Nokia.MetadataProvider;
using Xunit;

namespace Backend.Tests
{
    public class MetadataSourceFactoryTests : IDisposable
    {
        private readonly string m_pictures = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value from
        /// before the override.
        /// </summary>
        private readonly string m_previousSetting = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");

        public MetadataSourceFactoryTests()
        {
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", m_pictures);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", m_previousSetting);
            Directory.Delete(m_pictures, true);
        }

        [Theory]
        [InlineData(SourceType.Local)]
        [InlineData(SourceType.NcaCompanion)]
        [InlineData(SourceType.SkyDrive)]
        [InlineData(SourceType.Flickr)]
        [InlineData(SourceType.Picasa)]
        [InlineData(SourceType.Facebook)]
        public void GetsEachSourceOncePerType(SourceType type)
        {
            var credentials = new SourceCredentials { ApiKey = "key", AppId = "app", AppSecret = "secret" };

            IMetadataSource source = MetadataSourceFactory.GetSource(type, credentials);

            Assert.Equal(type, source.SourceType);
            // The same object comes back, so a source is created only once for its type and later
            // calls reuse it.
            Assert.Same(source, MetadataSourceFactory.GetSource(type, credentials));
        }
    }
}
