using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;

namespace valviRel.UI.Login
{
    /// <summary>
    /// The email address the user signs in with. Continue checks the address and hands it on only
    /// when it is valid; otherwise the reason shows as the error message.
    /// </summary>
    public class EmailInputViewModel : ViewModelBase, IEmailInputViewModel, ILoginErrorMessage
    {
        public const string EmptyEmailMessage = "Please enter your email address";
        public const string InvalidEmailMessage = "Please enter a valid email address";

        private readonly Action<string> _onContinue;
        private string _email;
        private string _errorMessage;
        private bool _isVisible = true;
        private ICommand _backCommand;

        public EmailInputViewModel(string email, Action<string> onContinue)
        {
            _email = email;
            _onContinue = onContinue;
            ContinueCommand = new RelayCommand(() =>
            {
                if (IsEmailValid()) _onContinue?.Invoke(Email.Trim());
            });
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public FocusManager FocusManager { get; } = new FocusManager();
        public ICommand ContinueCommand { get; }

        /// <summary>
        /// Null until the hosting screen supplies where back leads.
        /// </summary>
        public ICommand BackCommand
        {
            get => _backCommand;
            private set => SetProperty(ref _backCommand, value);
        }

        public bool IsEmailValid()
        {
            if (string.IsNullOrWhiteSpace(Email)) ErrorMessage = EmptyEmailMessage;
            else if (!new EmailAddressAttribute().IsValid(Email.Trim())) ErrorMessage = InvalidEmailMessage;
            else ErrorMessage = null;

            return ErrorMessage == null;
        }

        /// <summary>
        /// Clears the error; true when one was showing.
        /// </summary>
        public bool ResetEmailValid()
        {
            var hadError = ErrorMessage != null;
            ErrorMessage = null;
            return hadError;
        }

        public void SetErrorMessage(string errorMessage) => ErrorMessage = errorMessage;

        public void SetBackButtonCommand(Action back) => BackCommand = new RelayCommand(back);
    }
}
