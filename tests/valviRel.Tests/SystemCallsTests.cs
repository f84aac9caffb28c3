using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Valvirel.Library.Extensions;
using Xunit;

namespace valviRel.Tests
{
    public class SystemCallsTests : IDisposable
    {
        private readonly SystemCalls _systemCalls = new SystemCalls();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "syscalls_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        [Fact]
        public void FileIsWrittenCopiedMovedAndDeleted()
        {
            var file = _systemCalls.PathCombine(_root, "a.log");
            var copy = _systemCalls.PathCombine(_root, "b.log");
            var moved = _systemCalls.PathCombine(_root, "c.log");
            _systemCalls.DirectoryCreateDirectory(_root);
            _systemCalls.FileWriteAllText(file, "line");

            _systemCalls.FileCopy(file, copy, false);
            _systemCalls.FileMove(copy, moved);
            _systemCalls.FileDelete(file);

            Assert.False(_systemCalls.FileExists(file));
            Assert.False(_systemCalls.FileExists(copy));
            Assert.Equal("line", _systemCalls.FileReadAllText(moved));
            Assert.Equal(4, _systemCalls.GetFileSizeBytes(moved));
            Assert.Equal(_root, _systemCalls.DirectoryFromFilePath(moved));
        }

        [Fact]
        public void ListingsStayInTheTopDirectoryUnlessAskedDeep()
        {
            var sub = _systemCalls.PathCombine(_root, "sub");
            _systemCalls.DirectoryCreateDirectory(sub);
            _systemCalls.FileWriteAllBytes(_systemCalls.PathCombine(_root, "top.zip"), new byte[] { 1 });
            _systemCalls.FileWriteAllBytes(_systemCalls.PathCombine(sub, "deep.zip"), new byte[] { 2 });

            Assert.Single(_systemCalls.DirectoryGetFilesShallow(_root));
            Assert.Equal(2, _systemCalls.DirectoryGetFiles(_root, "*.zip", true).Length);
            Assert.Equal(new[] { sub }, _systemCalls.DirectoryGetDirectoriesShallow(_root));

            _systemCalls.DirectoryDelete(_root, true);
            Assert.False(_systemCalls.DirectoryExists(_root));
        }

        [Fact]
        public void MissingFileHasNoSizeOrTimes()
        {
            var missing = _systemCalls.PathCombine(_root, "none.txt");

            Assert.Null(_systemCalls.GetFileSizeBytes(missing));
            Assert.Null(_systemCalls.GetFileCreatedAt(missing));
            Assert.Null(_systemCalls.GetFileLastWriteTime(missing));
        }

        [Fact]
        public void RelativePathResolvesBesideTheExecutingAssembly()
        {
            var logPath = _systemCalls.GetFullPathRelativeToExecuting("logs");

            Assert.Equal(Path.Combine(_systemCalls.ExecutingAssemblyDirectory, "logs"), logPath);
            Assert.True(File.Exists(Path.Combine(_systemCalls.ExecutingAssemblyDirectory, "valviRel.dll")));
        }

        [Fact]
        public void SavedFileNameIsCleanedAndMadeUniqueKeepingItsExtension()
        {
            var clean = _systemCalls.ReplaceInvalidFileNameCharacters("a/b.pdf");
            var unique = _systemCalls.AddGuidToFilename(clean);

            Assert.Equal("a_b.pdf", clean);
            Assert.StartsWith("a_b_", unique);
            Assert.EndsWith(".pdf", unique);
            Assert.NotEqual(unique, _systemCalls.AddGuidToFilename(clean));
        }

        [Fact]
        public void StartedProcessReportsItsExit()
        {
            var process = _systemCalls.StartProcess("/bin/sh", "-c \"exit 3\"", useHiddenWindow: true);

            var waited = Stopwatch.StartNew();
            while (!_systemCalls.ProcessHasExited(process.Id) && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                _systemCalls.ThreadSleep(20);
            }

            Assert.True(process.IsCurrentUserProcess);
            Assert.Equal(3, process.GetExitCodeSafe());
        }

        [Fact]
        public void RunningProcessIsFoundForTheUserUntilKilled()
        {
            var process = _systemCalls.StartProcess("/bin/sleep", "30");
            try
            {
                Assert.Contains(_systemCalls.GetProcessesByNameForUser("sleep"), x => x.Id == process.Id && x.IsCurrentUserProcess);
                Assert.True(_systemCalls.IsProcessRunningForUser("sleep"));
                Assert.False(_systemCalls.ProcessHasExited(process.Id));
            }
            finally
            {
                _systemCalls.KillProcessesWithId(process.Id);
            }

            var waited = Stopwatch.StartNew();
            while (!_systemCalls.ProcessHasExited(process.Id) && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                _systemCalls.ThreadSleep(20);
            }

            Assert.True(_systemCalls.ProcessHasExited(process.Id));
        }

        [Fact]
        public void ProcessIdTakenByAnotherNameCountsAsExited()
        {
            var current = _systemCalls.GetCurrentProcessInfo();

            Assert.False(_systemCalls.ProcessHasExited(current.Id));
            Assert.False(_systemCalls.ProcessHasExited(current.Id, current.ProcessName));
            Assert.True(_systemCalls.ProcessHasExited(current.Id, current.ProcessName + "_other"));
        }

        [Fact]
        public void RestartStartsTheCurrentExecutableWithTheArgumentsJoined()
        {
            ISystemCalls systemCalls = new RestartRecordingSystemCalls { CurrentPath = @"C:\apps\valviRel.Host.exe" };
            var recorder = (RestartRecordingSystemCalls)systemCalls;

            systemCalls.RestartCurrentProcessSafe("RestartNormal", "PreviousChainCrashed");
            Assert.Equal(@"C:\apps\valviRel.Host.exe|RestartNormal PreviousChainCrashed|False", recorder.Started);

            systemCalls.RestartCurrentProcessAsAdminSafe("MachineAltatecOrgDetails");
            Assert.Equal(@"C:\apps\valviRel.Host.exe|MachineAltatecOrgDetails|True", recorder.Started);

            recorder.Started = null;
            recorder.CurrentPath = null;
            systemCalls.RestartCurrentProcessSafe("RestartNormal");
            Assert.Null(recorder.Started);
        }

        [Fact]
        public void MachineIdentifierIsTheSameOnEveryCall()
        {
            var first = _systemCalls.GetMachineIdentifier();

            Assert.Matches("^[0-9a-f]{64}$", first);
            Assert.Equal(first, new SystemCalls().GetMachineIdentifier());
        }

        [Fact]
        public void RegistryValueWrittenForTheUserIsReadBack()
        {
            var name = "SystemCallsTest" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\valviRelChainData"))
            {
                key.SetValue(name, "4.2");
                Assert.Equal("4.2", _systemCalls.ReadCurrentUserRegistryStringValue(@"SOFTWARE\valviRelChainData", name));

                key.DeleteValue(name);
            }

            Assert.Null(_systemCalls.ReadCurrentUserRegistryStringValue(@"SOFTWARE\valviRelChainData", name));
            Assert.Null(_systemCalls.ReadCurrentUserRegistryStringValue(@"SOFTWARE\NoSuchKey" + name, name));
        }

        /// <summary>
        /// Re-implements ISystemCalls over SystemCalls to record the start the restart asks for
        /// instead of starting the process again.
        /// </summary>
        private class RestartRecordingSystemCalls : SystemCalls, ISystemCalls
        {
            public string CurrentPath { get; set; }
            public string Started { get; set; }

            public new string GetCurrentProcessFilePath() => CurrentPath;

            public new ProcessInfo StartProcess(string filePath, string arguments = null, bool runAsAdmin = false, bool useHiddenWindow = false)
            {
                Started = $"{filePath}|{arguments}|{runAsAdmin}";
                return ProcessInfo.CreateWithDefaults(1, "valviRel.Host");
            }
        }
    }
}
