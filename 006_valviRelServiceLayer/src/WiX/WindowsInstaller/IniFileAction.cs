namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Action to perform on an .ini file.
    /// </summary>
    public enum IniFileAction
    {
        /// <summary>
        /// Create a new line or update an existing one.
        /// </summary>
        AddLine,

        /// <summary>
        /// Create a new line only if the tag is not present.
        /// </summary>
        CreateLine,

        /// <summary>
        /// Remove a line from a section if it exists.
        /// </summary>
        RemoveLine,

        /// <summary>
        /// Create a new line or append a value to an existing one.
        /// </summary>
        AddTag,

        /// <summary>
        /// Remove the tag.
        /// </summary>
        RemoveTag
    }
}
