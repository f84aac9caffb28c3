namespace valviRel.ServiceLayer.WiX.Compression
{
    /// <summary>
    /// Archive progress type.
    /// </summary>
    public enum ArchiveProgressType
    {
        /// <summary>
        /// The beginning of a file.
        /// </summary>
        StartFile,

        /// <summary>
        /// Some portion of the file was processed.
        /// </summary>
        PartialFile,

        /// <summary>
        /// The end of a file.
        /// </summary>
        FinishFile,

        /// <summary>
        /// The beginning of the archive.
        /// </summary>
        StartArchive,

        /// <summary>
        /// Some portion of the archive was processed.
        /// </summary>
        PartialArchive,

        /// <summary>
        /// The end of the archive.
        /// </summary>
        FinishArchive,
    }
}
