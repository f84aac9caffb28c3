/*
 * Posts a log record as JSON to the logging endpoint under ApiConstants' web server URL. Before
 * serializing, it fills in the Windows user, applies an optional caller tweak and adds a machine
 * identifier. MachineIdentifierHelper supplies that identifier: it picks one wired or wireless
 * adapter in a stable order and returns a SHA-256 hex hash of its MAC address, not the address
 * itself. Failures on the logging path go to the caller's exception callback or are swallowed
 * rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Services
{
    public static class LauncherServices
    {
        public static WebClient GetWebClient()
        {
            // The nested initializer sets Credentials on the WebClient's existing proxy, so
            // requests through an authenticating proxy present the current Windows user's
            // credentials.
            return new WebClient
            {
                Proxy = {Credentials = CredentialCache.DefaultNetworkCredentials}
            };
        }

        /// <summary>
        /// Builds the DTO, lets fnCustomSetDto adjust it, fills MachineIdentifier only if still
        /// null, then serializes and POSTs it synchronously. Exceptions outside the inner handlers,
        /// including upload failures and a second serialization failure, go to fnOnException
        /// instead of propagating.
        /// </summary>
        public static void SendLogToServerSafe(string applicationName, DesktopLogLevel level, string log, string chainVersion, string updaterVersion, Action<DesktopLogData> fnCustomSetDto, Action<Exception> fnOnException)
        {
            try
            {
                var apiConstants = new ApiConstants();
                var uri = new Uri(apiConstants.WebServerUrl + "/api/desktop/logging");
                
                var msg = applicationName + ": " + log;
                var dto = new DesktopLogData
                {
                    DesktopKey = "00000000-0000-0000-0000-000000000000", // Apps and Libraries
                    LogLevel = level,
                    Message = msg,
                    MessageTemplate = msg,
                    User = _GetWindowsUserSafe(),
                    ApplicationName = applicationName,
                    ChainVersion = chainVersion,
                    UpdaterVersion = updaterVersion
                };

                // A throwing or null fnCustomSetDto is ignored, and the DTO keeps whatever the
                // callback set before it failed.
                try
                {
                    // everything involved with setting up dto should be safe, but just in case
                    fnCustomSetDto(dto);
                }
                catch
                {
                    // do nothing
                }

                // Runs after the callback so a caller-supplied identifier wins and the adapter
                // scan is skipped; with no qualifying adapter the field stays null.
                dto.MachineIdentifier = dto.MachineIdentifier ?? _GetMachineIdentifierSafe();

                string json;
                try
                {
                    json = _ToJson(dto);
                }
                catch (SerializationException ex)
                {
                    // The first serialization failure is reported and its text is prepended to the
                    // message, so the record still carries it; if the retry also fails, the outer
                    // catch reports again.
                    fnOnException(ex);
                    
                    // try to encode ex into it
                    dto.MessageTemplate = $"{ex}\n{dto.MessageTemplate}";
                    dto.Message = dto.MessageTemplate;

                    json = _ToJson(dto);
                }

                using (var wc = GetWebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadString blocks until the server responds, and an error status surfaces
                    // as a WebException caught below.
                    wc.UploadString(uri, "POST", json);
                }
            }
            catch (Exception ex)
            {
                fnOnException(ex);
            }
        }

        // This is a Safe version.
        // A propper MAC Address is better for device lincencing, but this will suffice for our needs, to know if the updater/desktop has been installed on a device.
        private static string _GetMachineIdentifierSafe()
        {
            try
            {
                // Warnings are discarded, and a missing physical adapter yields null, as does any
                // exception while enumerating adapters.
                return MachineIdentifierHelper.GetMachineIdentifier(
                    fnRaiseWarning: (s) => { },
                    fnOnFailNetworkProvideDefault: () => null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string _GetWindowsUserSafe()
        {
            try
            {
                // On failure this returns an empty string rather than null, so User is never left
                // unset by this call.
                return WindowsIdentity.GetCurrent().Name;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string _ToJson(DesktopLogData dto)
        {
            using (var ms = new MemoryStream())
            {
                // The known types let the serializer write these exception classes where the DTO
                // holds them under a base or object-typed member; an unlisted type raises
                // SerializationException, which the caller handles by retrying.
                var jsonSerializer = new DataContractJsonSerializer(typeof(DesktopLogData), new[]
                    {
                        typeof(Exception),
                        typeof(ArgumentException),
                        typeof(ArgumentNullException),
                        typeof(ArgumentOutOfRangeException),
                        typeof(FileNotFoundException),
                        typeof(InvalidOperationException),
                        typeof(NullReferenceException),
                        typeof(ObjectDisposedException),
                        typeof(OutOfMemoryException),
                        typeof(PlatformNotSupportedException),
                        typeof(System.ComponentModel.Win32Exception)
                    }
                );
                jsonSerializer.WriteObject(ms, dto);
                // Rewinds after writing; without it ReadToEnd would start at the end of the stream
                // and return an empty string.
                ms.Position = 0;
                using (var sr = new StreamReader(ms))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }

    public static class MachineIdentifierHelper
    {
        private static class HashingHelpers
        {
            /// <summary>
            /// SHA-256 yields 32 bytes, so the result is 64 lowercase hex characters; x2 pads each
            /// byte, e.g. 0x0A becomes "0a".
            /// </summary>
            public static string HashBytes(byte[] data)
            {
                var sha256 = SHA256.Create();

                using (sha256)
                {
                    var hash = sha256.ComputeHash(data);

                    // return string ready for posting by encoding bytes as hex
                    var sb = new StringBuilder(hash.Length * 2);

                    foreach (var b in hash)
                    {
                        sb.AppendFormat("{0:x2}", b);
                    }

                    return sb.ToString();
                }
            }
        }

        public static string GetMachineIdentifier(Action<string> fnRaiseWarning, Func<string> fnOnFailNetworkProvideDefault)
        {
            // Adapters without an order key are dropped and the rest sort by key and then Id, so
            // the same adapter wins on each run while the adapter set is unchanged. Only when none
            // qualifies does it raise a warning listing each adapter type on its own line and
            // return the caller's default.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            // get the SAME address everytime, and IF not physical pysical don't give Identifyable info
            var netInt = interfaces
                .Select(x => new
                {
                    netInt = x,
                    key = _GetPhysicalNetworkOrderKey(x.NetworkInterfaceType)
                })
                .Where(x => x.key != null)
                // when ordering identical objects, NetworkInterfaceType should always match, so use sub ordering by Id
                .OrderBy(x => x.key)
                .ThenBy(x => x.netInt.Id) 
                .Select(x => x.netInt)
                .FirstOrDefault();

            if (netInt != null)
            {
                return HashingHelpers.HashBytes(netInt.GetPhysicalAddress().GetAddressBytes());
            }

            var types = string.Join("\n", interfaces.Select(x => x.NetworkInterfaceType.ToString()).ToArray());
            fnRaiseWarning("Could not find any physical Network Devices from:\n" + types);
            return fnOnFailNetworkProvideDefault();
        }

        // we want to be able to mix at the same order with wifi
        // The idea is to keep getting a stable order for network interfaces, so a lower order if better
        private static int? _GetPhysicalNetworkOrderKey(NetworkInterfaceType type)
        {
            // Wired types return their own enum value and Wireless80211 returns 1000 plus its
            // value, so Ethernet (6) and GigabitEthernet (117) sort before wireless (1071); every
            // other type returns null and is excluded.
            switch (type)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return (int) type;
                default:
                    if (type == NetworkInterfaceType.Wireless80211)
                    {
                        return 1000 + (int) type;
                    }

                    return null; // not physical or it has changes to not be physical enough
            }
        }
    }
}
