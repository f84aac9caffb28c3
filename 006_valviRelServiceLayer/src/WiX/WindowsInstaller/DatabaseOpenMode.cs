namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Describes the database open mode.
    /// </summary>
    public enum DatabaseOpenMode
    {
        /// <summary>
        /// Open database read-only, no persistent changes.
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// Open database read/write in transaction mode.
        /// </summary>
        Transact = 1,

        /// <summary>
        /// Open a database file directly with transactions disabled.
        /// </summary>
        Direct = 2,

        /// <summary>
        /// Create and open a database file read/write in transaction mode.
        /// </summary>
        Create = 3,

        /// <summary>
        /// Create and open a database file read/write direct with transactions disabled.
        /// </summary>
        CreateDirect = 4
    }
}
