using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Describes the types of locators available.
    /// </summary>
    [Flags]
    public enum LocatorTypes
    {
        /// <summary>
        /// Specifies a directory locator.
        /// </summary>
        Directory = 0,

        /// <summary>
        /// Specifies a filename locator.
        /// </summary>
        FileName = 1,

        /// <summary>
        /// Specifies a raw value.
        /// </summary>
        RawValue = 2,

        /// <summary>
        /// A file search will not redirect searching into system32.
        /// </summary>
        SixtyFourBit = 0x10
    }
}
