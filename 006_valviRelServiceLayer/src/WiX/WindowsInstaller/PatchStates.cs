using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Bitfield describing various patch states.
    /// </summary>
    [Flags]
    public enum PatchStates
    {
        /// <summary>
        /// No matching patches.
        /// </summary>
        None = 0,

        /// <summary>
        /// Matching patches in the applied state.
        /// </summary>
        Applied = 1,

        /// <summary>
        /// Matching patches in the superseded state.
        /// </summary>
        Superseded = 2,

        /// <summary>
        /// Matching patches in the obseleted state.
        /// </summary>
        Obsoleted = 4,

        /// <summary>
        /// Matching patches in the registered but not applied state.
        /// </summary>
        Registered = 8,

        /// <summary>
        /// All patches registered.
        /// </summary>
        All = Applied | Superseded | Obsoleted | Registered
    }
}
