using System;
using System.Linq;
using Microsoft.Win32;
using valviRel.Launcher;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using Xunit;

namespace valviRel.Tests
{
    // The no-argument test points the user data folder elsewhere for a moment: run alone.
    [CollectionDefinition("Launcher", DisableParallelization = true)]
    public class LauncherCollection
    {
    }

    // The launcher's start arguments, through Program.ProcessStartArgs as App hands them on.
    [Collection("Launcher")]
    public class LauncherTests
    {
        private static readonly ValvirelProduct[] _products =
            { ValvirelProduct.CurrentUserChain, ValvirelProduct.CurrentUserUpdater, ValvirelProduct.MachineUpdater };

        private sealed class Ui
        {
            public bool? EagerRepair;
            public int Windows;

            public ExitCode Run(params string[] args) => Program.ProcessStartArgs(
                args,
                (repair, uninstall, eagerlyRunRepair) => { Windows++; EagerRepair = eagerlyRunRepair; },
                _ => Windows++,
                _ => Windows++,
                _ => Windows++);
        }

        [Fact]
        public void ExtractMsi_WithWrongArgumentCount_FailsWithoutUi()
        {
            var ui = new Ui();

            Assert.Equal(ExitCode.FailedInternal.Code, ui.Run(LauncherConstants.ExtractMsiArg, "only-the-msi.msi").Code);
            Assert.Equal(0, ui.Windows);
        }

        [Fact]
        public void UnknownArgument_FailsWithoutUi()
        {
            var ui = new Ui();

            Assert.Equal(ExitCode.FailedInternal.Code, ui.Run("NotALauncherCommand").Code);
            Assert.Equal(0, ui.Windows);
        }

        // With no argument the launcher first tries to re-run a copy of itself from the user's
        // local data folder; when that copy cannot be made it opens the user window, without
        // starting a repair.
        [Fact]
        public void NoArgument_WhenItCannotRestartACopy_OpensTheUserWindow()
        {
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", "/dev/null/no-local-data");
            try
            {
                var ui = new Ui();

                Assert.Null(ui.Run().Code);
                Assert.Equal(1, ui.Windows);
                Assert.False(ui.EagerRepair);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }

        // The installer and the updater name products in these arguments; each one is handled
        // (nothing left to tidy here) rather than refused as unknown.
        [Fact]
        public void FailedInstallAndRegistryTidyArguments_AreRecognisedForEachProduct()
        {
            foreach (var arg in _products.SelectMany(p => new[] { LauncherConstants.FailedInstallArg(p), LauncherConstants.LegacyInstallRegistryTidyArg(p) }))
            {
                var ui = new Ui();

                Assert.True(ExitCode.Success.Code == ui.Run(arg).Code, arg);
                Assert.Equal(0, ui.Windows);
            }
        }

        // The framework key holds Release as a DWORD or as text, and Version as text. The values
        // found there are put back afterwards.
        [Fact]
        public void NetFrameworkVersionHelper_ReadsReleaseAndVersion()
        {
            const string path = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(path))
            {
                var saved = new[] { "Release", "Version" }.Select(name => (name, value: key.GetValue(name), kind: key.GetValue(name) == null ? RegistryValueKind.Unknown : key.GetValueKind(name))).ToArray();
                try
                {
                    key.SetValue("Release", 528040, RegistryValueKind.DWord);
                    key.SetValue("Version", "4.8.03761");
                    var read = NetFrameworkVersionHelper.GetNetFrameworkReleaseAndVersion();
                    Assert.Equal(528040, read.Release);
                    Assert.Equal(new Version(4, 8, 3761), read.Version);

                    key.SetValue("Release", "461808");
                    key.SetValue("Version", "not a version");
                    read = NetFrameworkVersionHelper.GetNetFrameworkReleaseAndVersion();
                    Assert.Equal(461808, read.Release);
                    Assert.Null(read.Version);
                }
                finally
                {
                    foreach (var (name, value, kind) in saved)
                    {
                        if (value == null) key.DeleteValue(name, false);
                        else key.SetValue(name, value, kind);
                    }
                }
            }
        }
    }
}
