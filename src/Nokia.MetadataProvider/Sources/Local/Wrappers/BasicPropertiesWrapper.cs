/*
 * Exposes a file's Windows basic properties, its modification time and its size in bytes, through
 * IBasicInfo. The wrapped properties object is required at construction.
 */
namespace Nokia.MetadataProvider.Sources.Local.Wrappers
{
    using System;
    using Windows.Storage.FileProperties;
    using Nokia.MetadataProvider.Sources.Local.Wrappers.Interfaces;
    using Nokia.MetadataProvider.Common;

    internal class BasicPropertiesWrapper : IBasicInfo
    {
        #region IBasicInfo Members

        public DateTime DateModified
        {
            get
            {
                // The DateTimeOffset's DateTime drops the offset and keeps the recorded clock
                // time.
                return this.InnerProperties.DateModified.DateTime;
            }
        }

        public BasicProperties InnerProperties { get; private set; }

        public ulong Size
        {
            get
            {
                return this.InnerProperties.Size;
            }
        }

        #endregion

        #region Constructors

        public BasicPropertiesWrapper(BasicProperties properties)
        {
            Ensure.IsNotNull("properties", properties);

            this.InnerProperties = properties;
        }

        #endregion
    }
}
