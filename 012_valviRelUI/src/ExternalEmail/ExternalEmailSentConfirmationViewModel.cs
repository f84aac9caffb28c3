using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// Shown once an email is sent. When the recipient's contact has no service or organisation,
    /// the form to complete it is shown below the message until it is saved or skipped.
    /// </summary>
    public class ExternalEmailSentConfirmationViewModel : ViewModelBase, IExternalEmailSentConfirmationViewModel, System.IDisposable
    {
        private object _currentDisplay;

        public ExternalEmailSentConfirmationViewModel(
            IExternalEmailService externalEmailService,
            IDesktopSchedulerProvider schedulerProvider,
            PatientThreadPatient patient,
            string caseReference,
            EmailContact to,
            string emailAddress,
            bool? saveSuccess,
            bool firstMessageInConversation,
            bool isTestFlow)
        {
            Patient = patient;
            CaseReference = caseReference;
            var about = patient?.Name.IsNullEmptyOrWhiteSpace() == false ? $" about {patient.Name}" : string.Empty;
            // A failed save to the record is said here; not saving at all (null) is not.
            SuccessMessage = $"Great! Your email to {emailAddress}{about} has been sent!"
                             + (saveSuccess == false ? " It could not be saved to the patient's record." : string.Empty);
            DisplayAssignMessage = firstMessageInConversation;
            DisplayTestFlowBanner = isTestFlow;
            if (to != null && (to.Service == null || to.Institution == null))
            {
                CurrentDisplay = new UpdateContactDetailsViewModel(externalEmailService, schedulerProvider, to,
                    () => CurrentDisplay = null,
                    () => CurrentDisplay = null);
            }
        }

        public PatientThreadPatient Patient { get; }
        public string CaseReference { get; }
        public string SuccessMessage { get; }

        public bool DisplayAssignMessage { get; }

        public object CurrentDisplay
        {
            get => _currentDisplay;
            private set => SetProperty(ref _currentDisplay, value);
        }

        public bool DisplayTestFlowBanner { get; }

        public void Dispose() => (CurrentDisplay as System.IDisposable)?.Dispose();
    }
}
