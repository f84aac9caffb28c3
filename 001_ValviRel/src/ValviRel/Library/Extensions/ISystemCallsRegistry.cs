/*
 * Declares reads of string registry values from the local machine and current user hives, by key
 * path and value name.
 */
namespace Valvirel.Library.Extensions
{
    public interface ISystemCallsRegistry
    {
        string ReadLocalMachineStringValue(string key, string valueName);

        string ReadCurrentUserRegistryStringValue(string key, string valueName);
    }
}
