using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Installer packages, read through the Windows Installer database API (msi.dll) and extracted
    /// with an administrative install (msiexec /a).
    /// </summary>
    public partial class SystemCalls
    {
        /// <summary>
        /// Each file's path relative to the folder an administrative install extracts into.
        /// </summary>
        public string[] GetFilePathsFromMsi(string msiPath)
        {
            var directories = _QueryMsi(msiPath, "SELECT `Directory`, `Directory_Parent`, `DefaultDir` FROM `Directory`", 3)
                .ToDictionary(x => x[0]);
            var componentDirectories = _QueryMsi(msiPath, "SELECT `Component`, `Directory_` FROM `Component`", 2)
                .ToDictionary(x => x[0], x => x[1]);

            string DirectoryPath(string directory)
            {
                var row = directories[directory];
                var parent = row[1];
                // The root (TARGETDIR, "SourceDir") is the extract folder itself; "." adds no folder.
                if (string.IsNullOrEmpty(parent) || parent == directory)
                {
                    return string.Empty;
                }

                var name = _MsiLongName(row[2].Contains(':') ? row[2].Substring(row[2].IndexOf(':') + 1) : row[2]);
                return name == "." ? DirectoryPath(parent) : Path.Combine(DirectoryPath(parent), name);
            }

            return _QueryMsi(msiPath, "SELECT `FileName`, `Component_` FROM `File`", 2)
                .Select(x => Path.Combine(DirectoryPath(componentDirectories[x[1]]), _MsiLongName(x[0])))
                .ToArray();
        }

        public ImmutableArray<MsiFileVersion>? QueryExpectedInstallerFileVersions(string msiFilePath)
        {
            try
            {
                var versions = _QueryMsi(msiFilePath, "SELECT `FileName`, `Version` FROM `File`", 2)
                    .Where(x => !string.IsNullOrEmpty(x[1]))
                    .Select(x => new MsiFileVersion(_MsiLongName(x[0]), x[1]))
                    .ToImmutableArray();
                return versions.IsEmpty ? null : versions;
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Could not query file versions from installer {msiFilePath}", msiFilePath);
                return null;
            }
        }

        public bool ExtractFromMsi(string sourceMsiPath, string targetDirectory)
        {
            var startInfo = new ProcessStartInfo("msiexec.exe", $"/a \"{sourceMsiPath}\" /qn TARGETDIR=\"{targetDirectory}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        /// <summary>
        /// Names in the installer tables are "SHORT~1|Long name" where the two differ.
        /// </summary>
        private static string _MsiLongName(string name) => name.Contains('|') ? name.Substring(name.IndexOf('|') + 1) : name;

        private static List<string[]> _QueryMsi(string msiPath, string query, int columnCount)
        {
            _CheckMsi(NativeMethods.MsiOpenDatabase(msiPath, IntPtr.Zero, out var database));
            try
            {
                _CheckMsi(NativeMethods.MsiDatabaseOpenView(database, query, out var view));
                try
                {
                    _CheckMsi(NativeMethods.MsiViewExecute(view, IntPtr.Zero));
                    var rows = new List<string[]>();
                    while (NativeMethods.MsiViewFetch(view, out var record) == 0)
                    {
                        try
                        {
                            rows.Add(Enumerable.Range(1, columnCount).Select(column => _MsiRecordString(record, column)).ToArray());
                        }
                        finally
                        {
                            NativeMethods.MsiCloseHandle(record);
                        }
                    }

                    return rows;
                }
                finally
                {
                    NativeMethods.MsiCloseHandle(view);
                }
            }
            finally
            {
                NativeMethods.MsiCloseHandle(database);
            }
        }

        private static string _MsiRecordString(IntPtr record, int column)
        {
            uint size = 0;
            NativeMethods.MsiRecordGetString(record, (uint)column, new StringBuilder(1), ref size);
            var buffer = new StringBuilder((int)size + 1);
            size++;
            _CheckMsi(NativeMethods.MsiRecordGetString(record, (uint)column, buffer, ref size));
            return buffer.ToString();
        }

        private static void _CheckMsi(uint result)
        {
            if (result != 0)
            {
                throw new System.ComponentModel.Win32Exception((int)result);
            }
        }
    }

    /// <summary>
    /// The Win32 calls SystemCalls makes.
    /// </summary>
    internal static class NativeMethods
    {
        public const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        public const uint TOKEN_QUERY = 0x0008;
        public const int TokenElevation = 20;
        public static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        public const uint WM_SETTINGCHANGE = 0x001A;
        public const uint SMTO_ABORTIFHUNG = 0x0002;

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, out int tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, string lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll")]
        public static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll")]
        public static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll")]
        public static extern uint MsiCloseHandle(IntPtr hAny);
    }
}
