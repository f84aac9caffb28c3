/*
 * Lists installed .NET Core shared runtime versions from the value names under the dotnet Setup
 * InstalledVersions key for the chosen architecture. It reads through the local-machine 32-bit
 * view and returns null when the key is absent.
 */
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    public static class NetCoreVersionHelper
    {
        public static string[]? GetNetCoreVersions(bool is64BitOperatingSystem)
        {
            // Registry entry is not available for 32 bit OS as only dotnetcore x64 are installed https://github.com/dotnet/runtime/issues/15485
            var key = "SOFTWARE\\dotnet\\Setup\\InstalledVersions\\"+ (is64BitOperatingSystem ? "x64" : "x86") +"\\sharedfx\\Microsoft.NETCore.App";
            
            using var registryKey = RegistryKey
                .OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(key);
            
            if (registryKey == null)
            {
                return null;
            }

            // The value names themselves form the result; their data is not read.
            return registryKey.GetValueNames();
        }
    }
}
