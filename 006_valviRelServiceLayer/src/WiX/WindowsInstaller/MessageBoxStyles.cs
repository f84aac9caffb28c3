using System;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Extra styles to <see cref="System.Windows.Forms.MessageBoxButtons"/>, <see cref="System.Windows.Forms.MessageBoxIcon"/>, and <see cref="System.Windows.Forms.MessageBoxDefaultButton"/>.
    /// </summary>
    [Flags]
    internal enum MessageBoxStyles
    {
        /// <summary>
        /// The message box is created with the WS_EX_TOPMOST window style.
        /// </summary>
        TopMost = 0x40000,

        /// <summary>
        /// The message is from Windows NT service notification.
        /// </summary>
        ServiceNotification = 0x200000
    }
}
