using System.Collections.Generic;
using Nokia.MetadataProvider.Sources.Local;
using Nokia.MetadataProvider.Sources.Facebook;
using Nokia.MetadataProvider.Sources.Flickr;
using Nokia.MetadataProvider.Sources.Nca;
using Nokia.MetadataProvider.Sources.Picasa;
using Nokia.MetadataProvider.Sources.SkyDrive;

namespace Nokia.MetadataProvider
{
    /// <summary>
    /// Metadata source factory class with helper methods
    /// </summary>
    public static class MetadataSourceFactory
    {
        /// <summary>
        /// Dictionary of available sources
        /// </summary>
        private static Dictionary<SourceType, IMetadataSource> _sources;

        /// <summary>
        /// Initializes the <see cref="MetadataSourceFactory"/> class.
        /// </summary>
        static MetadataSourceFactory()
        {
            // One cache for the process lifetime; each SourceType maps to at most one instance.
            _sources = new Dictionary<SourceType, IMetadataSource>();
        }

        /// <summary>
        /// Gets the asked metadata source.
        /// </summary>
        /// <param name="type">Type of the metadata source.</param>
        /// <param name="credentials">Credentials of the user.</param>
        /// <returns>Requested <see cref="IMetadataSource"/></returns>
        public static IMetadataSource GetSource(SourceType type, SourceCredentials credentials)
        {
            IMetadataSource source = null;

            // Credentials are used only when a type is first created. Later calls with other
            // credentials get the cached instance.
            if (_sources.TryGetValue(type, out source) == false)
            {
                source = CreateSource(type, credentials);

                // The result of CreateSource is cached even when null, so an unsupported type
                // keeps returning null without retrying.
                _sources.Add(type, source);
            }

            return source;
        }

        /// <summary>
        /// Gets the metadata source.
        /// </summary>
        /// <param name="type">Type of the source.</param>
        /// <returns>Requested <see cref="IMetadataSource"/></returns>
        internal static IMetadataSource GetSource(SourceType type)
        {
            IMetadataSource source;

            // Never creates a source; returns null until the public overload has run for this
            // type.
            if (_sources.TryGetValue(type, out source))
            {
                return source;
            }

            return null;
        }

        /// <summary>
        /// Creates the requested metadata source.
        /// </summary>
        /// <param name="type">Type of the metadata source.</param>
        /// <param name="credentials">The authentication context.</param>
        /// <returns>Requested <see cref="IMetadataSource"/></returns>
        private static IMetadataSource CreateSource(SourceType type, SourceCredentials credentials)
        {
            switch (type)
            {
                case SourceType.Local:
                    {
                        LocalContentSource localSource = new LocalContentSource();

                        // Checking starts before the source is cached or returned to the caller.
                        localSource.StartChecking();

                        return localSource;
                    }

                case SourceType.SkyDrive:
                    // People tags are switched off here and for Flickr; no other source gets this
                    // setting.
                    return new SkyDriveSource { ArePeopleTagsNeeded = false };

                case SourceType.Facebook:
                    // Only Facebook, Picasa and Flickr receive the credentials; Local, SkyDrive
                    // and NcaCompanion ignore them.
                    return new FacebookSource(credentials);

                case SourceType.Picasa:
                    return new PicasaSource(credentials);

                case SourceType.Flickr:
                    return new FlickrSource(credentials) { ArePeopleTagsNeeded = false };

                case SourceType.NcaCompanion:
                    return new NcaPeerSource(null, null, null);

                default:
                    // This null is then stored in the cache by GetSource.
                    return null;
            }
        }
    }
}
