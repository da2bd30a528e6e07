namespace Nokia.MetadataProvider.Sources.SkyDrive
{
    /// <summary>
    /// Width and height of a SkyDrive photo or video, in pixels.
    /// </summary>
    internal struct Resolution
    {
        /// <summary>
        /// A plain value type: copies are independent, and the default is 0 by 0.
        /// </summary>
        public uint Width { get; set; }

        public uint Height { get; set; }
    }
}
