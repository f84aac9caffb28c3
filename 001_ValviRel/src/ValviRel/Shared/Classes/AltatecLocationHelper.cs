/*
 * All file and process access goes through the injected ISystemCalls. GetAltatecVersion takes the
 * first hit from the known install directories and falls back to the first running process
 * location. It then reads the version from that path. Directory searches walk the subdirectories
 * returned for a path and skip any path containing AltatecWeb.exe.WebView2. They log and move past
 * folders that fail, then add matches found directly in the base directory.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using valviRel.Shared.Constants;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Locates AltatecWeb.exe and its config through ISystemCalls, from running processes or known
    /// install directories.
    /// </summary>
    public class AltatecLocationHelper
    {
        /// <summary>
        /// The process lookup uses the name without .exe, while file searches use the full file
        /// name.
        /// </summary>
        private const string _altatecProcessName = "AltatecWeb";
        private const string _altatecProcess = "AltatecWeb.exe";
        private const string _altatecWebWebView2Dir = "AltatecWeb.exe.WebView2";
        private readonly ISystemCalls _systemCalls;

        public AltatecLocationHelper(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        /// <summary>
        /// For example, an install hit of C:\Apps\EWC_5.10.2\Bin\AltatecWeb.exe gives 5.10.2 even
        /// when another copy is running. The result is null when both searches are empty or the
        /// chosen path has no EWC_ version.
        /// </summary>
        public string GetAltatecVersion()
        {
            // Both searches run on every call, even when the install search alone would decide the
            // result.
            var runningLocation = GetAltatecProcessRunningLocations().FirstOrDefault();
            var knownLocation = TryFindAltatecExePathsFromKnownInstallLocation().FirstOrDefault();

            return knownLocation.IsNullOrEmpty() ? 
                runningLocation.IsNullOrEmpty() ? null : _GetAltatecVersionFromFilePath(runningLocation) :
                _GetAltatecVersionFromFilePath(knownLocation);
        }

        /// <summary>
        /// A null result from the process lookup becomes an empty array, so callers never see null.
        /// </summary>
        public ImmutableArray<ProcessInfo> GetAltatecProcesses() =>
                _systemCalls.GetProcessesByNameAllUsersSafe(_altatecProcessName) ?? ImmutableArray<ProcessInfo>.Empty;

        /// <returns>
        ///   <para>If ALTATEC is not running, an empty list.</para>
        ///   <para>If ALTATEC is running but no running locations are found, an empty list.</para>
        ///   <para>If ALTATEC is running a list of running locations.</para>
        /// </returns>
        public ImmutableArray<string> GetAltatecProcessRunningLocations() =>
            GetAltatecProcesses()
                .Select(x => _systemCalls.GetProcessRunningLocationSafe(x, LogEventLevel.Verbose))
                .FilterToImmutableArray(x => x != null && _systemCalls.FileExists(x));

        /// <summary>
        /// Directories that do not exist are skipped. A search that throws gives an empty array for
        /// that directory and is logged at Error. Duplicate paths found under several directories
        /// are removed.
        /// </summary>
        public ImmutableList<string> TryFindAltatecExePathsFromKnownInstallLocation() =>
            ALTATECConstants.AltatecExeSearchDirectories
                .SelectMany(
                    altatecDirectory =>
                        (_systemCalls.DirectoryExists(altatecDirectory)
                            ? PerformSafe.PerformWithDefault(() => _GetAltatecFilePaths(altatecDirectory, _altatecProcess), ImmutableArray<string>.Empty, "Try find Altatec Process exe", LogEventLevel.Error)
                            : ImmutableArray<string>.Empty
                        ))
                .Distinct()
                .ToImmutableList();

        /// <summary>
        /// A null, empty or missing path gives an empty array without searching.
        /// </summary>
        public ImmutableArray<string> TryFindAltatecConfigFromPath(string path)
        {
            if (path.IsNullOrEmpty() || !_systemCalls.DirectoryExists(path))
                return ImmutableArray<string>.Empty;

            return PerformSafe.PerformWithDefault(() => _GetAltatecFilePaths(path, "AltatecWeb.exe.config"), ImmutableArray<string>.Empty, "Try get ALTATEC config file", LogEventLevel.Error);
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, such as
        /// TryFindAltatecConfigFromPath; it is used only in log messages.
        /// </summary>
        private ImmutableArray<string> _GetAltatecFilePaths(string path, string filename, [CallerMemberName] string caller = null)
        {
            var result = new System.Collections.Generic.List<string>();
            
            // The enumerator is advanced by hand rather than with foreach, so that an exception
            // from one step or one directory can be caught and the walk continued.
            using var enumerator = _systemCalls.DirectoryEnumerateDirectories(path, true).GetEnumerator();
            bool canMoveNext = true;
            while (canMoveNext)
            {
                try
                {
                    // The body still runs once after MoveNext returns false. canMoveNext is then
                    // false, so the loop ends after that pass.
                    canMoveNext = enumerator.MoveNext();
                    // Both sides are lowercased, so ...\altatecweb.exe.webview2\... is skipped
                    // regardless of case.
                    if (enumerator.Current == null || enumerator.Current.ToLower().Contains(_altatecWebWebView2Dir.ToLower()))
                        continue;

                    var filePath = _GetFilesAtPath(enumerator.Current, filename);
                    result.AddRange(filePath);
                }
                catch (Exception ex)
                {
                    // Failures whose message mentions the WebView2 folder are skipped without
                    // logging. Others log a warning with the current path and caller.
                    if (ex.Message.Contains(_altatecWebWebView2Dir))
                        continue;
                    Log.Warning(ex, "Could not access directory/files at path: {path} {caller}", enumerator.Current, caller);
                }
            }

            // The base directory is searched last, and its failures are logged by
            // PerformSafe.ActionWithTemplatedMessage.
            var filesAtBase =
                PerformSafe.ActionWithTemplatedMessage(
                () => _GetFilesAtPath(path, filename),
                    "Could not access directory/files at base {path} {caller}", path, caller);

            return result.CombineSafe(filesAtBase).ToImmutableArray();
        }

        private System.Collections.Generic.IEnumerable<string> _GetFilesAtPath(string path, string filename)
        {
            // Keeps only paths ending in filename, case-sensitively. For example, with
            // AltatecWeb.exe, a returned AltatecWeb.exe.config is dropped.
            return _systemCalls.DirectoryGetFiles(path, filename, false)
                .Where(x => x.EndsWith(filename));
        }

        private static string _GetAltatecVersionFromFilePath(string path)
        {
            // Takes the digits and dots after EWC_ in a path ending \AltatecWeb.exe. For example,
            // C:\Apps\EWC_5.10.2\Bin\AltatecWeb.exe gives 5.10.2. No match, or EWC_ with no digits,
            // gives an empty group and so null.
            Regex regex = new Regex(@"EWC_([0-9|\.]*).*\\AltatecWeb.exe");
            var version = regex.Match(path).Groups[1].Value;
            return version == string.Empty ? null : version;
        }
    }
}
