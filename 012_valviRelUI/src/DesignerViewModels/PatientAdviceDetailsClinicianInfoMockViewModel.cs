/*
 * Fixes the arguments of the patient advice details base view model for design time: the
 * design-time scheduler, an empty observable, no-op actions, email entry off, the mobile number
 * locked and one null argument. It adds no behaviour of its own.
 */
using valviRel.UI.Behaviours;
using valviRel.UI.PatientServices;
using System.Reactive.Linq;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientAdviceDetailsClinicianInfoMockViewModel : PatientAdviceDetailsViewModel
    {
        public PatientAdviceDetailsClinicianInfoMockViewModel()
            : base(DesignTimeScheduler.Instance,
                "Your mobile number",
                Observable.Empty<string>(),
                Valvirel.Library.Extensions.Actions.Empty,
                "No mobile number in record",
                isEmailEntryAllowed: false,
                isMobileNumberLocked: true,
                null,
                Valvirel.Library.Extensions.Actions.Empty)
        {
        }
    }
}
