/*
 * Declares the install progress types that InstallViewModel switches on, from Begin through
 * download and install failures to Complete, and four on/off states of a linked process.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services
{
    public enum InstallProgressType
    {
        Begin,
        Downloading,
        FailedDownload,
        Installing,
        FailedInstallRetry,
        FailedInstallComplete,
        Complete
    }

    public enum LinkedProcessState
    {
        Off,
        On,
        SwitchedOn,
        SwitchedOff
    }
}
