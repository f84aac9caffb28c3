/*
 * Reads the .NET Framework 4 Full setup key from the 32-bit view of HKLM and returns its Release
 * and Version values. Each value is parsed on its own, so either may be null, while a missing key
 * returns null instead of an object.
 */
using System;
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    // lifted from https://docs.microsoft.com/en-gb/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
    public static class NetFrameworkVersionHelper
    {
        public class NetFrameworkVersion
        {
            public NetFrameworkVersion(int? release, Version version)
            {
                Release = release;
                Version = version;
            }

            public int? Release { get; }
            public Version Version { get; }
        }

        public static NetFrameworkVersion GetNetFrameworkReleaseAndVersion()
        {
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey == null)
                {
                    return null;
                }

                var release = _TryParseInt(ndpKey.GetValue("Release"));

                // Version is used only when stored as a parseable string, e.g. "4.8.04084" becomes
                // 4.8.4084; any other form gives null.
                var ver = ndpKey.GetValue("Version") is string verStr && Version.TryParse(verStr, out var version)
                    ? version
                    : null;

                return new NetFrameworkVersion(release, ver);
            }
        }

        private static int? _TryParseInt(object value)
        {
            // A DWORD arrives as a boxed int; a string is parsed, and any other type, such as a
            // QWORD's long, falls through as null to TryParse and gives null.
            switch (value)
            {
                case null:
                    return null;
                case int i:
                    return i;
            }

            return int.TryParse(value as string, out var j)
                ? j
                : (int?) null;
        }
    }
}
