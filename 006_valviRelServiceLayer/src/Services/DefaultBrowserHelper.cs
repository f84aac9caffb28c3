/*
 * Reads the Windows registry through its 32-bit view to identify browsers as KnownBrowsers values.
 * The default browser comes from the current user's http UserChoice ProgId. The installed list
 * comes from enumerating StartMenuInternet client entries in the current-user and local-machine
 * hives. A separate MicrosoftEdge key check adds legacy Edge when no "Microsoft Edge" client entry
 * was seen. Nothing is cached, so each call reads the registry again.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    public class DefaultBrowserHelper : IDefaultBrowserHelper
    {
        public KnownBrowsers? GetDefaultBrowser()
        {
            // The key is disposed when the method returns; a missing UserChoice key yields null
            // rather than an exception.
            using var registryKey = RegistryKey
                .OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32)
                .OpenSubKey("SOFTWARE\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice");
            
            if (registryKey == null)
            {
                return null;
            }

            // A missing or non-string ProgId value is passed on as null to the mapping.
            return KnownBrowsers.GetBrowserFromProgramId(registryKey
                .GetValue("ProgId") as string);
        }

        public ImmutableArray<KnownBrowsers> GetInstalledBrowsers()
        {
            var browsers = new List<KnownBrowsers>();
            var edgeDetected = false;
            // Both hives are scanned into one list without deduplication, so a browser registered
            // in both appears twice.
            foreach (var hive in new[]
            {
                RegistryHive.CurrentUser, RegistryHive.LocalMachine
            })
            {
                var openedKey = _OpenKeySafe(hive, "SOFTWARE\\Clients\\StartMenuInternet");
                if (openedKey != null)
                {
                    // Any exception while reading a hive is swallowed without logging; browsers
                    // added before the failure stay in the list and the next hive is still
                    // scanned.
                    PerformSafe.ActionNoLog(() =>
                    {
                        using var key = openedKey;

                        foreach (var browserRegistryKeyName in key.GetSubKeyNames())
                        {
                            using var browserRegistryKey = key.OpenSubKey(browserRegistryKeyName);
                            if (browserRegistryKey != null)
                            {
                                // The key's default (unnamed) value holds the browser's registry
                                // name used for mapping.
                                var browserRegistryName =
                                    browserRegistryKey.GetValue(string.Empty) as string;

                                if (!string.IsNullOrWhiteSpace(browserRegistryName))
                                {
                                    browsers.Add(KnownBrowsers.GetBrowserFromRegistryName(browserRegistryName));

                                    if (browserRegistryName.Equals("Microsoft Edge"))
                                    {
                                        edgeDetected = true;
                                    }
                                }
                            }
                        }
                    });
                }
            }
            
            // Legacy Edge is added only when no client entry was named exactly "Microsoft Edge"
            // and the current-user MicrosoftEdge key can be opened.
            if (!edgeDetected && 
                _OpenKeySafe
                (
                RegistryHive.CurrentUser, 
                "SOFTWARE\\Microsoft\\MicrosoftEdge") !=null)
            {
                browsers.Add(KnownBrowsers.EdgeLegacy);
            }

            return browsers.ToImmutableArray();
        }

        /// <summary>
        /// Returns null both when the key is absent and when opening it throws; the failure is
        /// logged at Verbose level.
        /// </summary>
        private static RegistryKey? _OpenKeySafe(RegistryHive hive, string name)
        {
            return PerformSafe.Perform(
                () => RegistryKey.OpenBaseKey(hive, RegistryView.Registry32).OpenSubKey(name),
                "Attempt to open key for GetInstalledBrowsers", Serilog.Events.LogEventLevel.Verbose);
        }
    }
}
