using Nokia.MetadataProvider;
using Xunit;

namespace Backend.Tests
{
    public class MetadataSourceFactoryTests
    {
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
            Assert.Same(source, MetadataSourceFactory.GetSource(type, credentials));
        }
    }
}
