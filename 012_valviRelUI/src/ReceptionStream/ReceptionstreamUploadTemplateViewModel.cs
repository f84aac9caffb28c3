/*
 * Backs a form that uploads one template file to organisations identified by comma-separated
 * national codes. Editing either input clears the message and enables Submit only when both are
 * non-blank. On submit the codes are split, trimmed and de-duplicated, then checked with
 * NationalCodeHelper. Only if every code passes is the whole list sent to the service with the
 * file path. The outcome is shown as a green or red message, and success clears both inputs.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared;
using valviRel.Shared.Classes;

namespace valviRel.UI.ReceptionStream
{
    public class ReceptionStreamUploadTemplateViewModel : ViewModelBase, IReceptionStreamUploadTemplateViewModel
    {
        private readonly IReceptionStreamService _receptionStreamService;

        private string _filePath;
        private string _nationalCodes;
        private string _uploadMessage = "";
        private Brush _uploadMessageBrush = Brushes.Transparent;
        private bool _isSubmitting;

        public ReceptionStreamUploadTemplateViewModel(IReceptionStreamService receptionStreamService)
        {
            _receptionStreamService = receptionStreamService;
            _filePath = "";
            _nationalCodes = "";

            // Submit starts enabled even with empty inputs, so _OnSubmitClicked checks the
            // national codes itself before doing anything.
            Submit = new ButtonViewModel(new AsyncRelayCommand(_OnSubmitClicked), true, "Submit Template");
        }

        public string FilePath
        {
            get => _filePath;
            set => SetPropertyWithAction(ref _filePath, value, _ =>
                                                               {
                                                                   _SetUploadMessage(true, "", "");
                                                                   _AnalyseCanSubmit();
                                                               });
        }

        public string NationalCodes
        {
            get => _nationalCodes;
            set => SetPropertyWithAction(ref _nationalCodes, value, _ =>
                                                                    {
                                                                        _SetUploadMessage(true, "", "");
                                                                        _AnalyseCanSubmit();
                                                                    });
        }

        public string UploadMessage
        {
            get => _uploadMessage;
            private set => SetPropertyWithAction(ref _uploadMessage, value, _ => OnPropertyChangedExplicit(nameof(IsErrorVisible)));
        }

        public Brush UploadMessageBrush
        {
            get => _uploadMessageBrush;
            private set => SetProperty(ref _uploadMessageBrush, value);
        }

        public bool IsErrorVisible => !UploadMessage.IsNullEmptyOrWhiteSpace();

        public bool IsSubmitting
        {
            get => _isSubmitting;
            private set => SetProperty(ref _isSubmitting, value);
        }

        public ButtonViewModel Submit { get; }

        private void _AnalyseCanSubmit()
        {
            // Whitespace counts as blank: a file path with NationalCodes of "  " leaves Submit
            // disabled.
            Submit.Enabled = !FilePath.IsNullEmptyOrWhiteSpace() && !NationalCodes.IsNullEmptyOrWhiteSpace();
        }

        private void _SetUploadMessage(bool isSuccess, string success, string error)
        {
            UploadMessage = isSuccess ? success : error;
            UploadMessageBrush = isSuccess ? BrushesHelper.Green.Intensity130 : BrushesHelper.Red.Intensity100;
        }

        private async Task _OnSubmitClicked()
        {
            // The button is locked before validation, so each early return must call
            // _UpdateToNotSubmitting to restore its text and enable it again.
            _UpdateToIsSubmitting();

            if (_nationalCodes.IsNullEmptyOrWhiteSpace())
            {
                _SetUploadMessage(false, "", "No national codes provided");
                _UpdateToNotSubmitting();
                return;
            }

            // Codes are split on commas and trimmed, so "A1, B2" yields "B2" without its space;
            // Distinct removes exact duplicates only, and an empty entry from a trailing comma is
            // kept.
            var nationalCodes = _nationalCodes.Split(',').Select(c => c.Trim()).Distinct().ToImmutableArray();
            // Validation runs on the de-duplicated list, so "A1,A1 ,B2" becomes A1 and B2, and a
            // failing code is listed only once in the error.
            var invalidCodes = nationalCodes.FilterToImmutableArray(x => !NationalCodeHelper.IsLikelyGpPracticeFromNationalCode(x));

            if (invalidCodes.Any())
            {
                _SetUploadMessage(false, "", $"Unexpected format for the following national codes: {string.Join(", ", invalidCodes)}");
                _UpdateToNotSubmitting();
                return;
            }

            // The full validated list is sent in one call; nothing is uploaded when any code fails
            // the format check.
            var result = await _receptionStreamService.UploadTemplateToOrganisations(nationalCodes, FilePath);
            _UpdateToNotSubmitting();
            var isSuccess = result.Success;
            // The success message lists the codes actually sent, after trimming and
            // de-duplication.
            _SetUploadMessage(isSuccess,  $"Template upload succeeded for NationalCodes: {string.Join(", ", nationalCodes)}", $"Template could not be uploaded due to an error: {result.Error}");

            if (isSuccess)
            {
                // Fields are cleared directly rather than through the setters, so their actions do
                // not run: the message just shown is not wiped, and Submit keeps the enabled state
                // set by _UpdateToNotSubmitting.
                _filePath = "";
                _nationalCodes = "";
                OnPropertyChangedExplicit(nameof(FilePath));
                OnPropertyChangedExplicit(nameof(NationalCodes));
            }
        }

        private void _UpdateToIsSubmitting()
        {
            IsSubmitting = true;
            Submit.Text = "";
            Submit.Enabled = false;
        }

        private void _UpdateToNotSubmitting()
        {
            IsSubmitting = false;
            // The label is restored to the fixed text given in the constructor, because
            // _UpdateToIsSubmitting blanked it.
            Submit.Text = "Submit Template";
            Submit.Enabled = true;
        }
    }
}
