namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// The program's own layer over the operating system, made up of the ISystemCalls* pieces.
    /// </summary>
    public interface ISystemCalls : ISystemCallsClipboard, ISystemCallsFileSystem, ISystemCallsInstall,
        ISystemCallsMachine, ISystemCallsProcesses, ISystemCallsRegistry, ISystemCallsTasks,
        ISystemCallsUtility, ISystemCallsWindows
    {
    }
}
