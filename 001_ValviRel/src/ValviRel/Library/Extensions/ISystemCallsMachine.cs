namespace Valvirel.Library.Extensions
{
    using System;

    public interface ISystemCallsMachine
    {
        string MachineName { get; }

        bool IsUACEnabled();

        bool IsRunningAsAdmin();

        bool CanRunAsAdmin();
        
        /// <summary>
        /// Detect the number of processors e.g. 1 for a virtual machine, 2 laptop VMware, 6+ for desktop 
        /// </summary>
        /// <returns></returns>
        int ProcessorCount();

        string CurrentWindowsUserName();

        string GetOperatingSystemVersion();

        bool IsTerminalServer();

        string GetShortDateFormat();

        /// <summary>
        /// Pairs with GetShortDateFormat. Read the current format first if it must be restored
        /// later.
        /// </summary>
        bool SetShortDateFormat(string dateFormat);

        /// <summary>
        /// Nullable boot time, so callers must handle a missing value.
        /// </summary>
        DateTime? GetMachineBootTime();

        string GetMachineIdentifier();

        bool IsNetworkAvailable();

        bool Is64BitOperatingSystem();
    }
}
