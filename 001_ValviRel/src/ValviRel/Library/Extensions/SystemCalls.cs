using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Serilog;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions.Interfaces;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// The program's own layer over the operating system: each member does the plain System.IO,
    /// Process, registry or Win32 call its name gives. Members that no caller uses throw
    /// NotImplementedException.
    /// </summary>
    public partial class SystemCalls : ISystemCalls
    {
        private static readonly Random _random = new Random();

        // Windows keeps the user's short date format here; SetShortDateFormat writes the same value.
        private const string _internationalRegKey = @"Control Panel\International";
        private const string _shortDateValueName = "sShortDate";

        #region File system

        public string FileGetNameFromPath(string filePath) => Path.GetFileName(filePath);

        public string GetFullPathRelativeToExecuting(string relativePath) =>
            Path.GetFullPath(Path.Combine(ExecutingAssemblyDirectory, relativePath));

        public string[] FileReadAllLines(string filePath) => throw new NotImplementedException();

        public string FileReadAllText(string filePath) => File.ReadAllText(filePath);

        public byte[] FileReadAllBytes(string filePath) => File.ReadAllBytes(filePath);

        public void FileWriteAllBytes(string path, byte[] content) => File.WriteAllBytes(path, content);

        public void FileWriteAllText(string path, string content) => File.WriteAllText(path, content);

        public void FileAppendAllText(string path, string content) => throw new NotImplementedException();

        public void ZipFiles(string zipFileName, string[] fileNames) => throw new NotImplementedException();

        public void FileCopy(string source, string target, bool overwrite) => File.Copy(source, target, overwrite);

        public void FileDelete(string filePath) => File.Delete(filePath);

        public string[] DirectoryGetFilesShallow(string directory) => Directory.GetFiles(directory);

        public string[] DirectoryGetFiles(string path, string searchPattern, bool searchDeep = false) =>
            Directory.GetFiles(path, searchPattern, _SearchOption(searchDeep));

        public IEnumerable<string> DirectoryEnumerateDirectories(string path, bool searchDeep = false) =>
            Directory.EnumerateDirectories(path, "*", _SearchOption(searchDeep));

        public string[] DirectoryGetDirectoriesShallow(string directory) => Directory.GetDirectories(directory);

        public string[] DirectoryGetDirectories(string path, string searchPattern, bool searchDeep = false) =>
            Directory.GetDirectories(path, searchPattern, _SearchOption(searchDeep));

        public bool FileExists(string filePath) => File.Exists(filePath);

        public bool DirectoryExists(string directoryPath) => Directory.Exists(directoryPath);

        public void DirectoryDelete(string directoryPath, bool recursive) => Directory.Delete(directoryPath, recursive);

        public string DirectoryFromFilePath(string filePath) => Path.GetDirectoryName(filePath);

        public void DirectoryCreateDirectory(string directoryPath) => Directory.CreateDirectory(directoryPath);

        public void DirectoryMove(string existingPath, string updatedPath) => Directory.Move(existingPath, updatedPath);

        public void FileMove(string source, string target) => File.Move(source, target);

        public void DirectorySetFullAccessControlForAll(string directoryPath) =>
            _AddDirectoryFullControl(directoryPath, new SecurityIdentifier(WellKnownSidType.WorldSid, null));

        public void DirectorySetFullAccessControlForUser(string directoryPath) =>
            _AddDirectoryFullControl(directoryPath, WindowsIdentity.GetCurrent().User);

        public void FileSetFullAccessControlForUser(string directoryPath)
        {
            var security = File.GetAccessControl(directoryPath);
            security.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(directoryPath, security);
        }

        public string PathGetExtension(string path) => throw new NotImplementedException();

        public string PathCombine(params string[] paths) => Path.Combine(paths);

        public string PathGetTempPath() => Path.GetTempPath();

        public long? GetFileSizeBytes(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            return fileInfo.Exists ? fileInfo.Length : null;
        }

        /// <summary>
        /// "report.pdf" becomes "report_&lt;guid&gt;.pdf".
        /// </summary>
        public string AddGuidToFilename(string fileName) =>
            $"{Path.GetFileNameWithoutExtension(fileName)}_{Guid.NewGuid():N}{Path.GetExtension(fileName)}";

        public DateTimeOffset? GetFileCreatedAt(string filePath) =>
            File.Exists(filePath) ? new DateTimeOffset(File.GetCreationTime(filePath)) : null;

        public DateTime? GetFileLastWriteTime(string filePath) =>
            File.Exists(filePath) ? File.GetLastWriteTime(filePath) : null;

        public ImmutableArray<string> GetDriveNames() => DriveInfo.GetDrives().Select(x => x.Name).ToImmutableArray();

        public string ReplaceInvalidFileNameCharacters(string fileName, string replaceInvalidCharsWith = "_") =>
            string.Join(replaceInvalidCharsWith, fileName.Split(Path.GetInvalidFileNameChars()));

        private static SearchOption _SearchOption(bool searchDeep) =>
            searchDeep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

        /// <summary>
        /// The rule is inherited by every child file and folder.
        /// </summary>
        private static void _AddDirectoryFullControl(string directoryPath, IdentityReference identity)
        {
            var directoryInfo = new DirectoryInfo(directoryPath);
            var security = directoryInfo.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            directoryInfo.SetAccessControl(security);
        }

        #endregion

        #region Install

        public string GetUserAppDataLocalFolder() => GetUserAppDataLocalFolderStatic();

        public static string GetUserAppDataLocalFolderStatic() => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public string CommonApplicationDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// The 32-bit Program Files folder comes first, where the installers put the program.
        /// </summary>
        public string[] GetProgramFilesInstallFoldersOrdered() =>
            new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles }
                .Select(Environment.GetFolderPath)
                .Where(x => !string.IsNullOrEmpty(x))
                .Distinct()
                .ToArray();

        public Version GetFileVersion(string path)
        {
            var info = FileVersionInfo.GetVersionInfo(path);
            return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        public Version ParseVersionSafe(string versionText) => throw new NotImplementedException();

        #endregion

        #region Machine

        public string MachineName => Environment.MachineName;

        public bool IsUACEnabled() => UserPermissionsHelper.IsUACEnabled();

        public bool IsRunningAsAdmin() => UserPermissionsHelper.IsRunningAsAdminSafe();

        public bool CanRunAsAdmin() => UserPermissionsHelper.CanRunAsAdminSafe();

        public int ProcessorCount() => Environment.ProcessorCount;

        public string CurrentWindowsUserName() => WindowsIdentity.GetCurrent().Name;

        public string GetOperatingSystemVersion() => Environment.OSVersion.VersionString;

        public bool IsTerminalServer() => System.Windows.Forms.SystemInformation.TerminalServerSession;

        public string GetShortDateFormat() => ReadCurrentUserRegistryStringValue(_internationalRegKey, _shortDateValueName);

        /// <summary>
        /// Writes the user's short date format and tells running programs the regional settings
        /// changed.
        /// </summary>
        public bool SetShortDateFormat(string dateFormat)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(_internationalRegKey, true))
            {
                if (key == null)
                {
                    return false;
                }

                key.SetValue(_shortDateValueName, dateFormat, RegistryValueKind.String);
            }

            CultureInfo.CurrentCulture.ClearCachedData();
            NativeMethods.SendMessageTimeout(NativeMethods.HWND_BROADCAST, NativeMethods.WM_SETTINGCHANGE, IntPtr.Zero, "intl",
                NativeMethods.SMTO_ABORTIFHUNG, 1000, out _);
            return true;
        }

        public DateTime? GetMachineBootTime()
        {
            var lastBoot = _QueryWmiFirst("SELECT LastBootUpTime FROM Win32_OperatingSystem")?["LastBootUpTime"] as string;
            return lastBoot == null ? null : ManagementDateTimeConverter.ToDateTime(lastBoot);
        }

        /// <summary>
        /// A hash of the most physical network adapter's address; null when the machine has none.
        /// </summary>
        public string GetMachineIdentifier() =>
            MachineIdentifierHelper.GetMachineIdentifier(warning => Log.Warning(warning), () => null);

        public bool IsNetworkAvailable() => NetworkInterface.GetIsNetworkAvailable();

        public bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;

        private static ManagementBaseObject _QueryWmiFirst(string query)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                return results.Cast<ManagementBaseObject>().FirstOrDefault();
            }
        }

        #endregion

        #region Registry

        public string ReadLocalMachineStringValue(string key, string valueName) => _ReadStringValue(Registry.LocalMachine, key, valueName);

        public string ReadCurrentUserRegistryStringValue(string key, string valueName) => _ReadStringValue(Registry.CurrentUser, key, valueName);

        /// <summary>
        /// Null when the key or the value is absent.
        /// </summary>
        private static string _ReadStringValue(RegistryKey hive, string key, string valueName)
        {
            using (var subKey = hive.OpenSubKey(key))
            {
                return subKey?.GetValue(valueName)?.ToString();
            }
        }

        #endregion

        #region Tasks

        public void ThreadSleep(int millisecondsTimeout) => Thread.Sleep(millisecondsTimeout);

        public CancellationTokenSource CreateCancellationTokenSource(TimeSpan timeout) => new CancellationTokenSource(timeout);

        public Task TaskDelay(TimeSpan sleepSpan) => Task.Delay(sleepSpan);

        public Task TaskDelay(TimeSpan sleepSpan, CancellationToken token) => Task.Delay(sleepSpan, token);

        public Task<T> TaskRun<T>(Func<T> fnGetValue) => Task.Run(fnGetValue);

        public Task TaskRun(Func<Task> fnGetValue, CancellationToken token) => Task.Run(fnGetValue, token);

        public Task TaskRunTask(Func<Task> fnRun) => Task.Run(fnRun);

        public Task<T> TaskRunTask<T>(Func<Task<T>> fnRun) => Task.Run(fnRun);

        public Task TaskRun(Action fnRun) => Task.Run(fnRun);

        public Task TaskRun(Action fnRun, CancellationToken token) => Task.Run(fnRun, token);

        #endregion

        #region Utility

        public IStopWatch NewStopwatch() => new SystemStopWatch(new Stopwatch());

        public IStopWatch StopwatchStartNew() => new SystemStopWatch(Stopwatch.StartNew());

        public DateTime DateTimeNow => DateTime.Now;

        public DateTimeOffset DateTimeOffsetNow => DateTimeOffset.Now;

        public double RandomDouble()
        {
            lock (_random)
            {
                return _random.NextDouble();
            }
        }

        public ITypeSignature GenerateTypeSignature<T>() => ReflectionTypeSignatureGenerator.GetTypeSignature<T>();

        public int RandomInteger(int minValue, int maxValue)
        {
            lock (_random)
            {
                return _random.Next(minValue, maxValue);
            }
        }

        #endregion
    }
}
