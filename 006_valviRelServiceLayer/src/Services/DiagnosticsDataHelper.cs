/*
 * Gathers a snapshot of the installation, machine, user and runtime into one DiagnosticData object
 * for reporting. It reads the application context and both updater install locations. It also
 * queries system calls for machine, OS, admin and UAC state, the identity provider for user and
 * organisation, and the default-browser helper. Lookups that may throw are wrapped with
 * PerformSafe, so a failing item leaves a gap instead of stopping the whole report.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using Valvirel.Desktop.PublicDto;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public static class DiagnosticsDataHelper
    {
        public static DiagnosticData CreateDiagnosticData(IApplicationContextProvider applicationContextProvider,
            ISystemCalls systemCalls, IIdentityProvider identityProvider, IDefaultBrowserHelper defaultBrowserHelper)
        {
            var applicationContext = applicationContextProvider.GetContext();
            // The ?. leaves netVersion null when the release lookup returns null, so NetVersion is
            // then null instead of throwing.
            var  netVersion = NetFrameworkVersionChainHelper.GetNetFrameworkReleaseAndVersionSafe()?.Version;
            // One lookup serves both install locations; each entry below is null when the updater
            // has no version for that location.
            var updaterClientData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls);
            var userLocalUpdaterData = updaterClientData.GetVersionForLocation(InstallLocation.UserLocal);
            var machineUpdaterData = updaterClientData.GetVersionForLocation(InstallLocation.Machine);

            var userIdentity = identityProvider.GetUser();
            var organisationIdentity = identityProvider.GetOrganisation();
            
            var returnData = new DiagnosticData
            {
                ChainVersion = VersionDto.FromVersion(applicationContext.ChainVersion),
                LocalUpdater = userLocalUpdaterData == null
                    ? null
                    : new Valvirel.Desktop.PublicDto.VersionPath
                    {
                        FilePath = userLocalUpdaterData.FilePath,
                        Version = VersionDto.FromVersion(userLocalUpdaterData.Version),
                    },
                MachineUpdater = machineUpdaterData == null
                    ? null
                    : new Valvirel.Desktop.PublicDto.VersionPath
                    {
                        FilePath = machineUpdaterData.FilePath,
                        Version = VersionDto.FromVersion(machineUpdaterData.Version),
                    },
                MachineIdentifier = applicationContext.MachineId,
                MachineName = systemCalls.MachineName,
                MachineStartTime = systemCalls.GetMachineBootTimeSafe(),
                NetVersion = netVersion?.ToString(),
                WindowsUserName = systemCalls.CurrentWindowsUserNameSafe(),
                OSVersion = systemCalls.GetOperatingSystemVersion(),
                ShortDateFormat = systemCalls.GetShortDateFormat(),
                
                AltatecUsername = userIdentity.PrincipalSystemName,
                AltatecOrganisation = organisationIdentity.Name,
                UserIdRegistry = userIdentity.Id,
                OrgIdRegistry = organisationIdentity.ValviRelId,
                CanBeAdmin = systemCalls.CanRunAsAdmin(),
                IsRunningAsAdmin = systemCalls.IsRunningAsAdmin(),
                IsUacEnabled = systemCalls.IsUACEnabled(),
                SecurityProtocol = PerformSafe.PerformNoLog(() => ServicePointManager.SecurityProtocol.ToString()),

                FolderPaths = new FolderPaths
                {
                    CommonApplicationData = _GetFolderSafe(Environment.SpecialFolder.CommonApplicationData),
                    LocalApplicationData = _GetFolderSafe(Environment.SpecialFolder.LocalApplicationData),
                    Desktop = _GetFolderSafe(Environment.SpecialFolder.Desktop),
                    DesktopDirectory = _GetFolderSafe(Environment.SpecialFolder.DesktopDirectory),
                    CommonDesktopDirectory = _GetFolderSafe(Environment.SpecialFolder.CommonDesktopDirectory),
                    ProgramFiles = _GetFolderSafe(Environment.SpecialFolder.ProgramFiles),
                    ProgramFilesX86 = _GetFolderSafe(Environment.SpecialFolder.ProgramFilesX86),
                },

                InstalledLanguagePacks = PerformSafe.PerformNoLogStruct(() =>
                {
                    // The iterator runs lazily, so it only enumerates during ToImmutableArray
                    // below. Any exception therefore happens inside this guarded lambda.
                    var installedLanguagePacks = _GetInstalledLanguagePacks();
                    return installedLanguagePacks?.ToImmutableArray();
                }),
                
                DefaultBrowser = defaultBrowserHelper.GetDefaultBrowser().RegistryName,
            };
            return returnData;
        }
        
        /// <summary>
        /// Wraps Environment.GetFolderPath so that an exception during lookup is caught by
        /// PerformNoLog instead of stopping the report.
        /// </summary>
        private static String _GetFolderSafe(Environment.SpecialFolder type)
        {
            return PerformSafe.PerformNoLog(() =>
                Environment.GetFolderPath(type));
        }

        private static IEnumerable<String> _GetInstalledLanguagePacks()
        {
            // InstalledInputLanguages is a non-generic collection, so each item is typed as object
            // and matched below.
            var availableLanguages = System.Windows.Forms.InputLanguage.InstalledInputLanguages;
            foreach (var language in availableLanguages)
            {
                if (language is System.Windows.Forms.InputLanguage foundLanguage)
                {
                    // Produces entries such as "English (United States): en-US"; a null Culture
                    // leaves both parts empty, giving ": ".
                    yield return foundLanguage.Culture?.DisplayName + ": " + foundLanguage.Culture?.Name;
                }
            }
        }
    }
}
