/*
 * Drives a feedback form: it holds the user's text, sends it through an injected async submit
 * callback, and then shows either an error or a success state. The Submit command is enabled only
 * while no submission is running and the text is non-empty. Every change to FeedbackText re-checks
 * that condition. On failure the form unlocks so the user can retry. On success it stays locked,
 * shows the success state for three seconds and then calls the close action.
 */
namespace valviRel.UI.Feedback
{
    using System;
    using System.Threading.Tasks;
    using Valvirel.Library.Extensions;
    using ReceptionStreamManagement;

    public class FeedbackViewModel : ViewModelBase
    {
        private readonly Func<string, Task<Result>> _onSubmit;
        private readonly Action _closeWindow;
        /// <summary>
        /// A plain field rather than a notifying property, so each change to it must be followed by
        /// Submit.RaiseCanExecuteChanged for the button state to follow.
        /// </summary>
        private bool _isSubmitting;
        private string _feedbackText;
        private bool _showError;
        private string _errorText;
        private bool _showSuccess;

        public FeedbackViewModel(
            string feedbackText,
            string feedbackPromptText,
            string watermarkText,
            string successText,
            Action openSupportPage,
            Action openSNOMEDRequestPage,
            Func<string, Task<Result>> onSubmit,
            Action closeWindow
        )
        {
            _showSuccess = false;
            _feedbackText = feedbackText;
            _errorText = string.Empty;
            _isSubmitting = false;
            _showError = false;
            _onSubmit = onSubmit;
            _closeWindow = closeWindow;

            FeedbackPromptText = feedbackPromptText;
            WatermarkText = watermarkText;
            SuccessText = successText;

            OpenSupportLink = new RelayCommand(openSupportPage);
            OpenSNOMEDRequestLink = new RelayCommand(openSNOMEDRequestPage);

            Submit = new AsyncRelayCommand(
                _SubmitText,
                _CanSubmit
            );
        }

        public bool ShowSuccess
        {
            get => _showSuccess;
            private set => SetProperty(ref _showSuccess, value);
        }

        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value);
        }

        public bool ShowError
        {
            get => _showError;
            private set => SetProperty(ref _showError, value);
        }

        public string FeedbackText
        {
            get => _feedbackText;
            // Typing into the box re-queries _CanSubmit, so the button turns on as soon as the
            // text stops being empty.
            set => SetProperty(ref _feedbackText, value, _ => Submit.RaiseCanExecuteChanged(), false);
        }

        public string FeedbackPromptText { get; }
        public string WatermarkText { get; }
        public string SuccessText { get; }
        public RelayCommand OpenSupportLink { get; }
        public RelayCommand OpenSNOMEDRequestLink { get; }
        public AsyncRelayCommand Submit { get; }

        private bool _CanSubmit() =>
            !_isSubmitting && !_feedbackText.IsNullOrEmpty();

        private async Task _SubmitText()
        {
            _isSubmitting = true;
            // Raised before the await so the button disables immediately and a second click cannot
            // start a parallel submission.
            Submit.RaiseCanExecuteChanged();
            
            var result = await _onSubmit(_feedbackText);

            if (!result.Success)
            {
                // Only the failure path clears the flag, letting the user edit the text and submit
                // again.
                _isSubmitting = false;
                ErrorText = result.Error;
                ShowError = true;
            }
            else
            {
                // The success path leaves _isSubmitting true, so Submit stays disabled through the
                // 3000 ms delay and up to the close.
                ShowSuccess = true;
                await Task.Delay(3000);
                _closeWindow();
            }
            
            // Reached on both paths; on success it runs only after the delay and the close call.
            Submit.RaiseCanExecuteChanged();
        }
    }
}
