/*
 * Handles an unhandled exception from the Chain or Updater application. It writes the exception to
 * local files, sends it to the server as a Critical log, and can start the launcher when the
 * exception text looks like a broken install. Each step sits in a catch-all wrapper, so reporting
 * errors are swallowed rather than thrown on top of the original failure. A broken install is
 * detected when every substring of any one listed set appears in the exception's text. A
 * caller-owned ref flag limits launcher starts to one per flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Services
{
    public static class UnhandledExceptionHelper
    {
        /// <summary>
        /// The type selects the application name sent with the log and which version field receives
        /// the entry assembly version.
        /// </summary>
        public enum ApplicationType
        {
            Unknown,
            Chain,
            Updater
        }
        
        // Do this before the rest of the code can fail, e.g. logging
        // NOTE: This should never throw internally
        public static void LogUnhandledExceptionAllAttempts(ApplicationType applicationType, Exception? exception, Action<DesktopLogData> fnSetContext)
        {
            // A null exception is a no-op: nothing is written or sent.
            if (exception == null)
            {
                return;
            }
            
            // The local file write comes first and each step has its own wrapper, so a failing
            // write does not prevent the server send.
            _PerformSafeNoLog(() => _WriteExceptionToFile(exception));

            _PerformSafeNoLog(() => _SendUnhandledExceptionLogToServer(applicationType, exception, fnSetContext));
        }

        private static string _GetApplicationName(ApplicationType applicationType)
        {
            switch (applicationType)
            {
                case ApplicationType.Chain:
                    return "valviRel.Chain";
                case ApplicationType.Updater:
                    return "valviRel.Updater";
                default:
                    return "Unknown";
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _WriteExceptionToFile(Exception exception)
        {
            // ToFileTimeUtc gives 100-nanosecond ticks since 1601 UTC, and both files share this
            // number in their names. The relative names place them in the current working
            // directory.
            long timeSince1601In100nsDuration = DateTime.Now.ToFileTimeUtc();
            File.WriteAllText($"Log_{timeSince1601In100nsDuration}_excString.txt", exception.ToString());
            File.WriteAllText($"Log_{timeSince1601In100nsDuration}_excTrace.txt", exception.StackTrace);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _SendUnhandledExceptionLogToServer(ApplicationType applicationType, Exception exception, Action<DesktopLogData> fnSetContext)
        {
            // The broken-install classification is prefixed to the message, for example
            // "Unhandled: BrokenInstall" followed by a newline and the exception text.
            var exceptionTypeString = ExceptionIsFromBrokenInstallSafe(exception)
                ? "Unhandled: BrokenInstall"
                : "Unhandled: Normal";

            LauncherServices.SendLogToServerSafe(_GetApplicationName(applicationType),
                DesktopLogLevel.Critical,
                $"{exceptionTypeString}\n{exception}",
                applicationType == ApplicationType.Chain ? _GetVersionSafe() : null,
                applicationType == ApplicationType.Updater ? _GetVersionSafe() : null,
                dto =>
                {
                    // The context callback is wrapped again so its exceptions are swallowed, and
                    // the no-op exception handler discards send failures.
                    _PerformSafeNoLog(() => fnSetContext(dto));
                },
                _ => {});
        }

        private static string? _GetVersionSafe()
        {
            try
            {
                // A null entry assembly throws inside the try and yields null, as does a missing
                // version.
                return Assembly.GetEntryAssembly().GetName().Version?.ToString();
            }
            catch
            {
                return null;
            }
        }
        
        public static bool StartLauncherIfBrokenInstall(Exception exception, ref bool unhandledExceptionHasRaisedLauncher)
        {
            if (unhandledExceptionHasRaisedLauncher)
            {
                // Prevent spamming of launcher
                return false;
            }
            
            if (!ExceptionIsFromBrokenInstallSafe(exception))
            {
                return false;
            }
            
            // The flag is set before the start attempt, so a failed start is not retried for the
            // same flag.
            unhandledExceptionHasRaisedLauncher = true; 
            return _StartLauncherToHandleBrokenInstall();
        }
        
        private static bool _StartLauncherToHandleBrokenInstall()
        {
            return _PerformSafeBool(
                perform: () =>
                {
                    // The launcher is looked for beside the currently executing assembly.
                    var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    if (string.IsNullOrEmpty(folder))
                    {
                        return false;
                    }

                    // Only the top level of that folder is searched, taking the first path ending
                    // in "valviRel.Launcher.exe".
                    var entryPoint = Directory.GetFiles(folder)
                        .FirstOrDefault(x => x.EndsWith("valviRel.Launcher.exe"));
                    
                    if (string.IsNullOrEmpty(entryPoint))
                    {
                        return false;
                    }

                    // The launcher receives the argument "BrokenInstalledProduct"; the result is
                    // true only when Process.Start returns a process object.
                    return Process.Start(new ProcessStartInfo
                    {
                        FileName = entryPoint,
                        Arguments = "BrokenInstalledProduct",
                        Verb = string.Empty
                    }) != null;
                }
            );
        }

        public static bool ExceptionIsFromBrokenInstallSafe(Exception? exception)
        {
            // A FileLoadException reading "Could not load file or assembly ... manifest definition
            // does not match the assembly reference" satisfies the second set. A null exception
            // becomes an empty string and matches nothing; any error during matching yields false.
            return _PerformSafeBool(
                () => _MatchesAnySet(exception?.ToString() ?? string.Empty, 
                    
                    _BuildAllMatches("System.IO.FileNotFoundException: Could not load file or assembly"),
                    
                    _BuildAllMatches("System.IO.FileLoadException: Could not load file or assembly",
                        "manifest definition does not match the assembly reference"),
                    
                    _BuildAllMatches("System.IO.FileLoadException: Could not load file or assembly",
                        "The given assembly name or codebase was invalid"),
                    
                    _BuildAllMatches("System.BadImageFormatException: Could not load file or assembly",
                        "The module was expected to contain an assembly manifest"),
                    
                    _BuildAllMatches("System.BadImageFormatException: Bad IL format"),
                    
                    _BuildAllMatches("System.TypeLoadException: Method",
                        "does not have an implementation"),
                    
                    _BuildAllMatches("System.TypeLoadException: Could not load type",
                        "does not have an implementation"),
                    
                    _BuildAllMatches("System.MissingMethodException: Method not found"),
                    
                    _BuildAllMatches("System.MissingFieldException: Field not found")
                )
            );
        }

        /// <summary>
        /// Groups its arguments into one set whose substrings must all be present.
        /// </summary>
        private static string[] _BuildAllMatches(params string[] matches)
        {
            return matches;
        }
        
        private static bool _MatchesAnySet(string message, params string[][] matchesAnySet)
        {
            foreach (var matchAllSet in matchesAnySet)
            {
                // Contains is case-sensitive and ordinal, so the matches must agree exactly in
                // case; an empty set would match any message.
                if (matchAllSet.All(message.Contains))
                {
                    return true;
                }
            }

            return false;
        }
        
        private static void _PerformSafeNoLog(Action perform)
        {
            try
            {
                perform();
            }
            catch
            {
                // ignore
            }
        }
        
        /// <summary>
        /// Any exception from the function is swallowed and reported as false.
        /// </summary>
        private static bool _PerformSafeBool(Func<bool> perform)
        {
            try
            {
                return perform();
            }
            catch
            {
                // ignore
                return false;
            }
        }
    }
}
