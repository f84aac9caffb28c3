using System.Runtime.InteropServices;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Native handler for external user interface messages.
    /// </summary>
    /// <param name="context">Context pointer.</param>
    /// <param name="messageType">Type of message.</param>
    /// <param name="message">Message text.</param>
    /// <returns>Result of message.</returns>
    internal delegate int NativeExternalUIHandler(nint context, int messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);
}
