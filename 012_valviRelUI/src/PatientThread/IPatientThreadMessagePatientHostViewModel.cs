/*
 * Declares a host that holds the selected IPatientThreadViewModel and its
 * IPatientThreadHostFooterViewModel, plus an enabled flag and a patient-change spinner flag.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using System.Collections.Immutable;

namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadMessagePatientHostViewModel
    {
        bool IsEnabled { get; }
        bool ShowPatientChangeSpinner { get; }
        IPatientThreadViewModel SelectedThread { get; }
        IPatientThreadHostFooterViewModel Footer { get; }
    }
}
