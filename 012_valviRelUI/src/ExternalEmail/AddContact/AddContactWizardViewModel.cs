/*
 * Runs a two-step add-contact flow. The first step is a kept email-entry page that is created
 * once. Continuing from it looks the address up through the external email service and swaps in a
 * contact-details editing page. That page can switch back to the email page. CurrentPage holds
 * whichever page is active, and its setter disposes each page it replaces. The only page it never
 * disposes is the email page, which Dispose releases last.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail.AddContact
{
    public class AddContactWizardViewModel : ViewModelWithView<AddContactWizardView>, IDisposable
    {
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IExternalEmailService _externalEmailService;
        private readonly IDialogService _dialogService;
        private readonly Action<EmailContact> _onAdd;
        private readonly EmailPageViewModel _emailPage;
        private readonly Func<string, bool> _isUrlValidSecureFn;
        /// <summary>
        /// Holds the email page or an edit-details page, and is null after Dispose.
        /// </summary>
        private object _currentPage;

        /// <summary>
        /// Static, so every wizard instance reports through the same email tracker, which is also
        /// handed to both pages.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        public AddContactWizardViewModel(Func<string, bool> isSecureEmailFn,
            IDesktopSchedulerProvider schedulerProvider,
            IExternalEmailService externalEmailService,
            IDialogService dialogService,
            string emailAddress,
            Func<Task> onCancel,
            Action<EmailContact> onAdd,
            Func<string, bool> isUrlValidSecureFn)
        {
            _schedulerProvider = schedulerProvider;
            _externalEmailService = externalEmailService;
            _dialogService = dialogService;
            _onAdd = onAdd;
            // The email page calls _OnContinue with the typed address, and calls onCancel to leave
            // the flow.
            _emailPage = new EmailPageViewModel(isSecureEmailFn, _tracker, emailAddress, onCancel, _OnContinue);
            CurrentPage = _emailPage;
            _isUrlValidSecureFn = isUrlValidSecureFn;
        }

        public object CurrentPage
        {
            get => _currentPage;
            private set
            {
                // Replacing the page disposes the outgoing one, except the same instance being set
                // again or the kept email page.
                if (_currentPage != null
                    && _currentPage != value
                    && _currentPage != _emailPage
                    && _currentPage is IDisposable disposableCurrentPage)
                    disposableCurrentPage.Dispose();
                SetProperty(ref _currentPage, value);
            }
        }

        /// <summary>
        /// If the lookup succeeds, the found contact's fields are copied into a new contact marked
        /// UserCreated. If it fails, a contact is built with only the typed address. For example,
        /// an unknown address produces a contact whose ExternalEmailContactId is null.
        /// </summary>
        private async Task _OnContinue(string emailAddress)
        {
            WrappedResult<EmailContact> getResult = await _externalEmailService.GetContactByEmailAddress(emailAddress);
            EmailContact contact = getResult.Success
                ? new EmailContact(
                    getResult.Result.ExternalEmailContactId,
                    getResult.Result.EmailAddress,
                    getResult.Result.DisplayName,
                    getResult.Result.OrganisationName,
                    getResult.Result.Service,
                    getResult.Result.Institution,
                    EmailContactSourceType.UserCreated,
                    false,
                    getResult.Result.Notes,
                    getResult.Result.RowVersionBase64,
                    getResult.Result.OrganisationContactDataRowVersionBase64,
                    getResult.Result.PhoneNumber,
                    getResult.Result.WebsiteUrl)
                : new EmailContact(null,
                    emailAddress,
                    null,
                    null,
                    null,
                    null,
                    EmailContactSourceType.UserCreated,
                    false,
                    null,
                    null,
                    null,
                    null,
                    null);
            // A non-null id exists only when the lookup succeeded with an id, so that case is
            // tracked as an existing contact.
            _tracker.TrackClickedContinueInAddContactFlow(contactAlreadyExists: contact.ExternalEmailContactId != null);
            // The back callback returns a Task that sets CurrentPage to the kept email page on a
            // pool thread. The setter then disposes this edit page, and the email page keeps its
            // state.
            CurrentPage = new EditContactDetailsViewModel(contact,
                _schedulerProvider,
                _externalEmailService,
                _dialogService,
                _tracker,
                _onAdd,
                () => Task.Run(() => CurrentPage = _emailPage),
                _isUrlValidSecureFn);
        }

        /// <summary>
        /// Clearing CurrentPage disposes whichever page is active; the email page is then disposed
        /// explicitly, because the setter never disposes it.
        /// </summary>
        public void Dispose()
        {
            CurrentPage = null;
            _emailPage?.Dispose();
        }
    }
}
