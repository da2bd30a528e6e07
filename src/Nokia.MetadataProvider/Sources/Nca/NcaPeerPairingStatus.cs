namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// The pairing status of an NCA peer, as the NCA service sends and takes it.
    /// </summary>
    internal static class NcaPeerPairingStatus
    {
        /// <summary>
        /// Same text that SendPairedRequest writes into pairing_status.
        /// </summary>
        public const string NcaPeerPairingStatusPaired = "paired";
    }
}
