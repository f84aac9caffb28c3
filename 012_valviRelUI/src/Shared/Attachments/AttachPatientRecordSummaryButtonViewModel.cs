/*
 * Backs a button that lets the user attach a patient record summary. It holds an injected
 * multi-select drop-down view model and two visibility flags, both false at construction, that
 * notify bindings through SetProperty. GetStartedWithRecordViewCommand asks the dialog service for
 * a modal opt-in dialog. The dialog's content is a GpOptInViewModel that gets the record view
 * service and that dialog's own Close action.
 */
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.ExternalEmail.RecordView;
using valviRel.UI.Shared.Dialogs;

namespace valviRel.UI.Shared.Attachments
{
    public class AttachPatientRecordSummaryButtonViewModel : ViewModelBase
    {
        private bool _isEnableRecordViewVisible;
        private bool _isPatientRecordSummaryVisible;
        private readonly IDialogService _dialogService;
        private readonly IRecordViewService _recordViewService;

        public AttachPatientRecordSummaryButtonViewModel(
            IDialogService dialogService,
            IRecordViewService recordViewService,
            IDropDownButtonMultiSelectViewModel patientRecordSummaryButton)
        {
            _dialogService = dialogService;
            _recordViewService = recordViewService;

            _isEnableRecordViewVisible = false;
            _isPatientRecordSummaryVisible = false;

            PatientRecordSummaryButton = patientRecordSummaryButton;

            // The command takes no parameter and has no can-execute condition, so it can run at
            // any time.
            GetStartedWithRecordViewCommand = new RelayCommand(_DisplayRecordViewOptInModal);
        }

        public IDropDownButtonMultiSelectViewModel PatientRecordSummaryButton { get; }

        public bool IsPatientRecordSummaryVisible
        {
            get => _isPatientRecordSummaryVisible;
            set => SetProperty(ref _isPatientRecordSummaryVisible, value);
        }

        public bool IsEnableRecordViewVisible
        {
            get => _isEnableRecordViewVisible;
            set => SetProperty(ref _isEnableRecordViewVisible, value);
        }

        public RelayCommand GetStartedWithRecordViewCommand { get; }

        private void _DisplayRecordViewOptInModal()
        {
            // The factory lambda receives the dialog being created, so the opt-in view model is
            // handed the Close method of that same dialog and can dismiss it.
            _dialogService.CreateAndShowModalDialog(
                "Switch on Record View for your practice",
                dialog => new GpOptInViewModel(_recordViewService, dialog.Close));
        }
    }
}
