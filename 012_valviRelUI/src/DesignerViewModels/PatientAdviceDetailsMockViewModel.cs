/*
 * Builds a patient advice details view model for the designer from fixed values: an empty
 * patient-details stream, a sample name, a no-op action and email entry off. The constructor then
 * sets the title and switches delivery to SMS.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Behaviours;
using valviRel.UI.PatientServices;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientAdviceDetailsMockViewModel : PatientAdviceDetailsViewModel
    {
        public PatientAdviceDetailsMockViewModel()
            : base(DesignTimeScheduler.Instance,
                Observable.Empty<IPatientDetails>(),
                "Mr Timmy Test",
                Actions.Empty,
                "No mobile number in record",
                isEmailEntryAllowed: false,
                "Enter patient's email")
        {
            // Runs after the base constructor, so this title replaces any title the base set.
            _title = "SMS details";
            UpdateDeliveryMethod(valviRel.ServiceLayer.Entities.PatientAdviceMessageDelivery.Sms);
        }
    }
}
