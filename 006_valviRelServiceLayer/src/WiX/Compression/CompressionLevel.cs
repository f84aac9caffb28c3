namespace valviRel.ServiceLayer.WiX.Compression
{
    /// <summary>
    /// Compression level.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// Compression level none.
        /// </summary>
        None = 0,

        /// <summary>
        /// Compression level min.
        /// </summary>
        Min = 1,

        /// <summary>
        /// Compression level normal.
        /// </summary>
        Normal = 6,

        /// <summary>
        /// Compression level max.
        /// </summary>
        Max = 10,
    }
}
