/*
 * Registers a per-user custom URI protocol in the Windows registry so that opening such a link
 * starts the current executable with a launch argument and the link, and turns such a launch into
 * a passwordless login. PerformArgParseAndLogin stops if a login already exists, checks the
 * argument shape, then tries the query-string form (host "login" with applicationUserId and
 * token). If that form fails, it falls back to the path form, where the third '/' segment is the
 * email and the rest of the link is the token. The async login delegates are run through
 * Task.Run(...).Result, so each call blocks the caller until the login finishes.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using Microsoft.Win32;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    public static class MagicLinkHelper
    {
        /// <summary>
        /// Callers pass a message first and optional context strings after it.
        /// </summary>
        public delegate void LogDelegate(params string[] args);
        public delegate System.Threading.Tasks.Task<bool> LoginWithPasswordlessDelegate(string email, string token, PasswordlessType passwordlessType);
        public delegate System.Threading.Tasks.Task<bool> LoginWithPasswordlessByIdDelegate(string applicationUserId, string token, PasswordlessType passwordlessType, string loginCorrelationId);

        /// <summary>
        /// Returns false when any registry step throws (PerformWithDefault logs at Error and yields
        /// false) or when the read-back check fails.
        /// </summary>
        public static bool WriteUriProtocolToRegistry(ISystemCalls systemCalls, string uriProtocol, string uriLaunchArg) {
            return Valvirel.Library.Extensions.PerformSafe.PerformWithDefault(() => {
                string appPath = systemCalls.GetCurrentProcessFilePath();
                return _WriteRegistryUriProtocol(uriProtocol, appPath, uriLaunchArg);
            }, false, message: "Error writing magic link protocol", level: LogEventLevel.Error);
        }

        /// <summary>
        /// Writes under HKCU\SOFTWARE\Classes\&lt;protocol&gt;, so no machine-wide rights are
        /// needed; SetValue with an empty name sets the key's default value.
        /// </summary>
        private static bool _WriteRegistryUriProtocol(string uriProtocol, string appPath, string uriLaunchArg) {
            var topLevelSoftwareKey = Registry.CurrentUser.CreateSubKey("SOFTWARE", true);
            var softwareKey = topLevelSoftwareKey.CreateSubKey("Classes", true);
            var protocolKey = softwareKey.CreateSubKey(uriProtocol, true);
            
            protocolKey.SetValue("", $"URL:{uriProtocol} Protocol");
            // The empty "URL Protocol" value is what makes Windows treat the key as a URI scheme
            // handler.
            protocolKey.SetValue("URL Protocol", "");

            protocolKey.CreateSubKey("DefaultIcon", true).SetValue("", $@"{appPath},-1");
            var subKeyCommand = protocolKey.CreateSubKey("shell", true).CreateSubKey("open", true).CreateSubKey("command", true);
            // Example: appPath C:\My App\a.exe and launch arg --magic give "C:\My App\a.exe"
            // --magic "%1". Windows replaces %1 with the full link, and the quotes keep paths and
            // links with spaces as single arguments.
            var writeValue = @$"""{appPath}"" {uriLaunchArg} ""%1""";
            subKeyCommand.SetValue("", writeValue);

            // Read back
            var writtenValue = subKeyCommand.GetValue("");
            // A value that is not a string, or differs from what was written, counts as failure.
            return (writtenValue as string) == writeValue;
        }

        /// <summary>
        /// Expects exactly two arguments with the link in args[1], which matches the command line
        /// written above when args come from Main. Every failure is logged and returns without an
        /// exception.
        /// </summary>
        public static void PerformArgParseAndLogin(string[] args, 
            Func<System.Threading.Tasks.Task<bool>> fnIsLoggedIn,
            LoginWithPasswordlessDelegate fnLoginWithPasswordless, 
            LoginWithPasswordlessByIdDelegate fnLoginWithPasswordlessById,
            LogDelegate logError,
            LogDelegate logInfo) {
            // Blocks on the async check; an existing login skips all parsing.
            if (System.Threading.Tasks.Task.Run(fnIsLoggedIn).Result) {
                return;
            }

            string logArgsInfo = $"Args count: {args.Length}";
            if (args.Length != 2) {
                logError($"Args count not 2", logArgsInfo);
                return;
            }

            var infoArg = args[1];
            string[] allArgs = infoArg.Split('/');
            if (allArgs.Length <= 3) {
                logError($"Split args on '/', invalid count: {allArgs.Length}", logArgsInfo);
                return;
            }

            // The id-based form is tried first with the whole link; the email form runs only when
            // it returns false.
            if (_TryLoggingWithPasswordlessById(args[1], logArgsInfo, logInfo, fnLoginWithPasswordlessById)) {
                return;
            }

            _LoginWithPasswordLessUsingEmail(fnLoginWithPasswordless, logError, logArgsInfo, infoArg, allArgs[2]);
        }

        private static bool _TryLoggingWithPasswordlessById(string url, string logArgsInfo, LogDelegate logInfo, LoginWithPasswordlessByIdDelegate fnLoginWithPasswordlessById) {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) {
                logInfo("Invalid uri for magic link. Falling back to LoginWithPasswordLessUsingEmail");
                return false;
            }

            if (uri.Host != "login") {
                logInfo("Invalid uri for magic link - Invalid Path. Falling back to LoginWithPasswordLessUsingEmail");
                return false;
            }

            // ParseQueryString URL-decodes values and returns null for absent keys. "token="
            // yields an empty string, not null, so it passes the null check.
            NameValueCollection urlQueryParameters = HttpUtility.ParseQueryString(uri.Query);
            
            string applicationUserId = urlQueryParameters["applicationUserId"];
            if (applicationUserId == null) {
                logInfo("Invalid uri for magic link - Missing applicationUserId. Falling back to LoginWithPasswordLessUsingEmail");
                return false;
            }

            string token = urlQueryParameters["token"];
            if (token == null) {
                logInfo("Invalid uri for magic link - Missing token. Falling back to LoginWithPasswordLessUsingEmail");
                return false;
            }

            // Optional; a null value is passed through to the delegate unchanged.
            string loginCorrelationId = urlQueryParameters["loginCorrelationId"];
            bool loginSuccess = System.Threading.Tasks.Task.Run(() => fnLoginWithPasswordlessById(applicationUserId, token, PasswordlessType.MagicLink, loginCorrelationId)).Result;
            if (!loginSuccess) {
                logInfo("Could not log in with passwordless. Falling back to LoginWithPasswordLessUsingEmail", logArgsInfo);
                return false;
            }

            return true;
        }

        private static void _LoginWithPasswordLessUsingEmail(LoginWithPasswordlessDelegate fnLoginWithPasswordless, LogDelegate logError, string logArgsInfo, string infoArg, string email) {
            // allArgs[2] must contain "@" to be treated as an email.
            if (email == null || !email.Contains("@")) {
                logError("Email Invalid", email, logArgsInfo);
                return;
            }

            int tokenStartIndex = infoArg.IndexOf(email, StringComparison.Ordinal) + email.Length + 1;
            if (tokenStartIndex >= infoArg.Length) {
                logError("Could not find token after email", email, logArgsInfo);
                return;
            }

            string token = infoArg.Substring(tokenStartIndex);
            // A failed login is only logged; nothing is retried.
            bool loginSuccess = System.Threading.Tasks.Task.Run(() => fnLoginWithPasswordless(email, token, PasswordlessType.MagicLink)).Result;
            if (!loginSuccess) {
                logError("Could not log in with passwordless");
                return;
            }
        }
    }
}
