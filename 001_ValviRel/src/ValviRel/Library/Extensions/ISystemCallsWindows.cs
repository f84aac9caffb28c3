/*
 * Declares Windows operations that minimise, maximise or restore the window of the process with
 * the given id.
 */
namespace Valvirel.Library.Extensions
{
    public interface ISystemCallsWindows
    {
        void MinimizeProcessWindow(int processId);
        void MaximizeProcessWindow(int processId);
        // https://stackoverflow.com/questions/59040128/bring-another-program-window-to-front-and-maximized
        void RestoreProcessWindow(int processId);
    }
}
