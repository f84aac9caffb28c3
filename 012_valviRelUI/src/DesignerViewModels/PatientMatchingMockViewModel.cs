/*
 * Derives from the patient matching view model with null for its first two arguments, a patient
 * callback that returns a completed task without doing anything, and an empty string as the last
 * argument, so construction needs no services.
 */
using System.IO.Compression;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Desktop.Shared.Code.Navigation;
using valviRel.Desktop.Shared.EventsTracking;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Base;
using valviRel.ServiceLayer.Chain;
using valviRel.UI.Shared.PatientMatching;
using System.Threading.Tasks;
using System.Windows;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientMatchingMockViewModel : PatientMatchingViewModel
    {
        public PatientMatchingMockViewModel()
            : base(
                null,
                null,
                (PatientThreadPatient patient) => Task.CompletedTask,
                string.Empty)
        {
        }
    }
}
