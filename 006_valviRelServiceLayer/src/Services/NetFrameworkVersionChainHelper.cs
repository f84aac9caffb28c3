/*
 * Reports whether the installed .NET Framework is below LauncherConstants.MinimumDoNetVersion. The
 * lookup is wrapped so that errors are logged at Error level and yield null instead of throwing.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.Constants;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    public static class NetFrameworkVersionChainHelper
    {
        public static bool IsNetFrameworkUnsupported()
        {
            var installed = GetNetFrameworkReleaseAndVersionSafe()?.Version;
            // An unknown version (null) counts as supported; only a version that was read and is
            // below the minimum returns true.
            return installed != null && installed < LauncherConstants.MinimumDoNetVersion;
        }
      
        public static NetFrameworkVersionHelper.NetFrameworkVersion? GetNetFrameworkReleaseAndVersionSafe()
        {
            return PerformSafe.Perform(
                NetFrameworkVersionHelper.GetNetFrameworkReleaseAndVersion,
                "Error getting .NET framework version",
                LogEventLevel.Error); 
        }
    }
}
