/*
 * Declares a thread host footer: its thread context, a connection status as a TextBrush, and two
 * system-loading flags.
 */
using valviRel.Shared;
using valviRel.UI.Shared;

namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadHostFooterViewModel
    {
        ThreadContextViewModel Context { get; }
        TextBrush ConnectionStatus { get; }
        bool ShowSystemLoading { get; }
        bool IsSystemLoaded { get; }
    }
}
