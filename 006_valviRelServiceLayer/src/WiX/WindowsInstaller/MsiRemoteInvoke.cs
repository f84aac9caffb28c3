using System.Runtime.InteropServices;

namespace valviRel.ServiceLayer.WiX.WindowsInstaller
{
    /// <summary>
    /// Calls the registered remote API for the given function.
    /// </summary>
    /// <param name="request">Request.</param>
    /// <param name="response">Response.</param>
    internal delegate void MsiRemoteInvoke(RemoteMsiFunctionId id, [MarshalAs(UnmanagedType.SysInt)] nint request, [MarshalAs(UnmanagedType.SysInt)] out nint response);
}
