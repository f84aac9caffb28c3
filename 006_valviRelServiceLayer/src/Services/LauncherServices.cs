/*
 * Posts a single log entry as JSON to the desktop logging endpoint under the configured web server
 * URL. SendLogToServerSafe builds a DesktopLogData with the Windows user and version fields, then
 * lets the caller adjust it through fnCustomSetDto. It fills the machine identifier only if the
 * caller left it null. It then serialises with DataContractJsonSerializer and uploads with a
 * WebClient whose proxy uses the default network credentials. Failures are passed to fnOnException
 * instead of being thrown from the method.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Services
{
    public static class LauncherServices
    {
        /// <summary>
        /// The proxy gets the current user's default network credentials so requests can pass
        /// through a proxy that requires them.
        /// </summary>
        public static WebClient GetWebClient()
        {
            return new WebClient
            {
                Proxy =
                {
                    Credentials = CredentialCache.DefaultNetworkCredentials
                }
            };
        }

        public static void SendLogToServerSafe(string applicationName, DesktopLogLevel level, string log,
            string? chainVersion,
            string? updaterVersion,
            Action<DesktopLogData> fnCustomSetDto,
            Action<Exception> fnOnException)
        {
            // Any failure building the URI, serialising or uploading lands in the outer catch and
            // is handed to fnOnException.
            try
            {
                const string productionDesktopKey = "<DESKTOP_KEY>";

                var constants = new ApiConstants();
                var uri = new Uri($"{constants.WebServerUrl}/api/desktop/logging");

                // The application name prefixes the text, for example "valviRel.Chain: Unhandled:
                // Normal ..."; the same string is used for both Message and MessageTemplate.
                var message = $"{applicationName}: {log}";

                var logData = new DesktopLogData
                {
                    DesktopKey = productionDesktopKey,
                    LogLevel = level,
                    Message = message,
                    MessageTemplate = message,
                    User = _GetWindowsUserSafe(),
                    ApplicationName = applicationName,
                    ChainVersion = chainVersion,
                    UpdaterVersion = updaterVersion
                };

                try
                {
                    // Exceptions from the caller's customisation are ignored, so the entry is
                    // still sent with whatever fields were set before the failure.
                    fnCustomSetDto(logData);
                }
                catch
                {
                    // ignore
                }

                // The ??= keeps an identifier the callback already supplied; otherwise one is
                // computed, and it can still end up null.
                logData.MachineIdentifier ??= _GetMachineIdentifierSafe();

                string jsonBody;

                try
                {
                    jsonBody = _ToJson(logData);
                }
                catch (SerializationException ex)
                {
                    // On a serialisation failure the caller is told, the exception text is
                    // prepended to the message, and serialisation is retried once; a second
                    // failure goes to the outer catch.
                    fnOnException(ex);
                    logData.MessageTemplate = $"{ex}\n{logData.MessageTemplate}";
                    logData.Message = logData.MessageTemplate;
                    jsonBody = _ToJson(logData);
                }

                using var client = GetWebClient();

                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The server response is discarded; only an exception signals failure.
                _ = client.UploadString(uri, "POST", jsonBody);
            }
            catch (Exception ex)
            {
                fnOnException(ex);
            }
        }
        
        /// <summary>
        /// Warnings from the identifier lookup are dropped, and when no physical adapter exists the
        /// default supplied is null, as is the result of any exception.
        /// </summary>
        private static string? _GetMachineIdentifierSafe()
        {
            try
            {
                return MachineIdentifierHelper.GetMachineIdentifier(
                    fnRaiseWarning: _ => {},
                    fnOnFailNetworkProvideDefault: () => null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when the current Windows identity cannot be
        /// read.
        /// </summary>
        private static string _GetWindowsUserSafe()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Name;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string _ToJson(DesktopLogData dto)
        {
            using var memoryStream = new MemoryStream();

            // The known types let exception objects of these listed types be serialised inside the
            // DTO; other runtime types may cause the SerializationException handled by the caller.
            var serializer = new DataContractJsonSerializer(typeof(DesktopLogData), new[]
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
                typeof(Win32Exception)
            });

            serializer.WriteObject(memoryStream, dto);
            // The stream is rewound because writing leaves its position at the end, which would
            // make ReadToEnd return nothing.
            memoryStream.Position = 0;

            using var streamReader = new StreamReader(memoryStream);

            return streamReader.ReadToEnd();
        }
    }
}
