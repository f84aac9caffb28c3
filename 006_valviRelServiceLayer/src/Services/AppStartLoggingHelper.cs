/*
 * Runs startup checks for the desktop app and for the updater. Both compare the App.config
 * "version" setting, and the file versions of the valvirel*.dll files found beside the executing
 * assembly, against an expected version. Any mismatch is logged as an error tagged with the
 * Desktop alert route. The desktop variant then starts background work that checks admin rights in
 * two ways. If either check reports true, it starts the launcher with "PostInstall" when the .NET
 * Framework is reported unsupported. The version checks finish on the calling thread before that
 * background work is started.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;

namespace valviRel.ServiceLayer.Services
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.Desktop)]
    public static class AppStartLoggingHelper
    {
        /// <summary>
        /// The version checks run synchronously here. Only the admin checks and the possible
        /// launcher start are handed to Task.Run inside ObservableHelpers.RunAsync, whose
        /// IDisposable is returned to the caller.
        /// </summary>
        public static IDisposable ChainPerformStartupChecks(ISystemCalls systemCalls, Version expectedVersion)
        {
            _CheckConfigAndDllVersions(systemCalls, expectedVersion, "valviRel Desktop");

            return ObservableHelpers.RunAsync(() =>
                Task.Run(() =>
                {
                    var userPrincipalRunAsAdmin = UserPermissionsHelper.CanRunAsAdminUserPrincipalSlowSafe();
                    var interopRunAsAdmin = UserPermissionsHelper.CanRunAsAdminSafe();
                    // Comparing with true means only a definite true counts as yes. This logs the
                    // case where the UserPrincipal check allows admin but the interop check does
                    // not.
                    if (userPrincipalRunAsAdmin == true && interopRunAsAdmin != true)
                    {
                        Serilog.Log.Information("CanRunAdmin: UserPrincipal (true), Interop (false)");
                    }

                    // Either check alone is enough to attempt the framework upgrade.
                    if (userPrincipalRunAsAdmin == true || interopRunAsAdmin == true)
                    {
                        _TryUpgradeDotNetVersionIfBelowMinimum(systemCalls);
                    }
                })
            );
        }

        public static void UpdaterPerformStartupChecks(ISystemCalls systemCalls, Version expectedVersion)
        {
            _CheckConfigAndDllVersions(systemCalls, expectedVersion, "Updater");
        }

        private static void _CheckConfigAndDllVersions(ISystemCalls systemCalls, Version expectedVersion,
            string product)
        {
            // With no expected version there is nothing to compare against, so the error is logged
            // and the other checks are skipped.
            if (expectedVersion == null)
            {
                LogWith.SentryRouteTagError(DesktopSentryAlertRoute.Desktop, "{Product} Version Unknown on startup",
                    product);
                return;
            }

            var appConfigVersionText = _GetConfigSetting("version");
            Version.TryParse(appConfigVersionText, out Version appConfigVersion);
            if (appConfigVersion == null || appConfigVersion != expectedVersion)
            {
                LogWith.SentryRouteTagError(DesktopSentryAlertRoute.Desktop,
                    "{Product} App.config version invalid. Expected: {expected}. App.config: {appConfigVersion}",
                    product, expectedVersion, appConfigVersion);
            }

            PerformSafe.Action(() =>
            {
                // Each path is paired with its file version. A pair is kept when the version could
                // not be read (null) or differs from the expected one.
                var mismatchVersions = _FindValvirelDllPathsFromExecuting(systemCalls)
                    .Select(fp => (fp, version: systemCalls.GetFileVersionSafe(fp, product + " initial version check")))
                    .FilterToImmutableList(x => x.version == null || x.version != expectedVersion);

                if (mismatchVersions.Any())
                {
                    // Each mismatch becomes a "path : version" line, with "<missing>" for an
                    // unreadable version, and all lines go into one error event.
                    var mismatchVersionJoined = mismatchVersions.Select(x => $"{x.fp} : {x.version?.ToString() ?? "<missing>"}")
                        .ToJoinedWithNewline();
                    LogWith.SentryRouteTagError(DesktopSentryAlertRoute.Desktop,
                        "{Product} valviRel dlls mismatch expected version {expectedVersion}. Files: {mismatchVersions}",
                        product, expectedVersion, mismatchVersionJoined);
                }
            }, "Check " + product + " file versions", Serilog.Events.LogEventLevel.Error);
        }

        private static System.Collections.Generic.IEnumerable<string>
            _FindValvirelDllPathsFromExecuting(ISystemCalls systemCalls)
        {
            // Null entries and three named DLLs are dropped. EndsWith here is case-sensitive, so a
            // path that differs from these names only in letter case stays in the list.
            return systemCalls.DirectoryGetFiles(systemCalls.ExecutingAssemblyDirectory, "valvirel*.dll", false)
                .Where(fp => fp != null
                             && !fp.EndsWith("valviRel.Persistence.dll")
                             && !fp.EndsWith("valviRel.Reference.dll")
                             && !fp.EndsWith("valviRel.Extensions.dll"));
        }

        /// <summary>
        /// defaultValue is used when the setting is absent, and it is also the fallback passed to
        /// PerformWithDefault.
        /// </summary>
        private static string _GetConfigSetting(string key, string defaultValue = null)
        {
            return PerformSafe.PerformWithDefault(() => new ConfigurationManagerHelper().GetAppSetting(key) ?? defaultValue,
                defaultValue, "Could not app get config key: " + key, Serilog.Events.LogEventLevel.Error);
        }

        /// <summary>
        /// This is only called after one of the admin checks passed, and it starts the launcher
        /// only when the framework check reports unsupported.
        /// </summary>
        private static void _TryUpgradeDotNetVersionIfBelowMinimum(ISystemCalls systemCalls)
        {
            if (NetFrameworkVersionChainHelper.IsNetFrameworkUnsupported())
            {
                systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", "PostInstall");
            }
        }
    }
}
