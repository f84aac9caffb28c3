/*
 * Edits an existing email contact, or fills in details for a new one. The original EmailContact is
 * copied into a SimpleEditableContact, and that same instance is shared with
 * EditGlobalContactDetailsViewModel. Saving builds a new EmailContact from the edited fields plus
 * the original's fixed ones, then adds or updates it through IExternalEmailService. A failure
 * shows a dialog, an add conflict loads the returned contact into the form, and a success goes to
 * the onSave callback. IsSaving gates both commands while a save runs, and Dispose ends the
 * validation subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.ExternalEmail.ContactCard;
using DynamicData.Binding;
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.ExternalEmail.AddContact
{
    public class EditContactDetailsViewModel : ViewModelBase, IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private EmailContact _originalContact;
        private readonly IExternalEmailService _externalEmailService;
        private readonly IDialogService _dialogService;
        private readonly Action<EmailContact> _onSave;
        private readonly Func<Task> _onBack;
        private readonly AnalyticsEmailTracker _tracker;

        public EditContactDetailsViewModel(
            EmailContact originalContact,
            IDesktopSchedulerProvider schedulerProvider,
            IExternalEmailService externalEmailService,
            IDialogService dialogService,
            AnalyticsEmailTracker tracker,
            Action<EmailContact> onSave,
            Func<Task> onBack,
            Func<string, bool> isUrlValidSecureFn,
            Action onContactChanged = null
        )
        {
            _originalContact = originalContact;
            // A contact counts as existing only when it has an ExternalEmailContactId. This
            // decides between update and add in _OnSave, and it also sets the header text.
            IsExistingContact = originalContact.ExternalEmailContactId != null;
            Contact = new SimpleEditableContact(
                originalContact.DisplayName,
                originalContact.Service,
                originalContact.Institution,
                originalContact.Notes,
                originalContact.PhoneNumber,
                originalContact.WebsiteUrl,
                originalContact.EmailAddress,
                isUrlValidSecureFn,
                true,
                onContactChanged
            );
            _externalEmailService = externalEmailService;
            _dialogService = dialogService;
            _tracker = tracker;
            _onSave = onSave;
            _onBack = onBack;

            // Both view models receive the same Contact instance, so edits made through
            // EditGlobalContactDetails show up here and are what gets saved.
            EditGlobalContactDetails =
                new EditGlobalContactDetailsViewModel(
                    externalEmailService,
                    schedulerProvider,
                    Contact);

            // Each time the contact's validation errors change, SaveCommand's CanExecute is
            // re-evaluated, so Save turns on or off as fields become valid or invalid.
            this.WhenPropertyChanged(x => x.Contact)
                .SelectMany(
                    c => Observable
                        .FromEventPattern<System.ComponentModel.DataErrorsChangedEventArgs>(
                            h => c.Value.ErrorsChanged += h,
                            h => c.Value.ErrorsChanged -= h
                        )
                )
                .Subscribe(_ => { SaveCommand.RaiseCanExecuteChanged(); }
                ).DisposeWith(_disposable);

            // Save is allowed only when the contact has no validation errors and no save is
            // running.
            SaveCommand = new AsyncRelayCommand(
                _OnSave,
                () => !Contact.HasErrors && !IsSaving
            );
            BackCommand = new AsyncRelayCommand(
                _OnBack,
                () => !IsSaving
            );
        }

        public AsyncRelayCommand SaveCommand { get; }
        public AsyncRelayCommand BackCommand { get; }

        public EditGlobalContactDetailsViewModel EditGlobalContactDetails { get; }

        public SimpleEditableContact Contact { get; }

        private bool _isExistingContact;
        private bool _isSaving;

        public bool IsExistingContact
        {
            get => _isExistingContact;
            // HeaderText is derived from this flag, so a change raises its notification too.
            private set => SetPropertyWithAction(ref _isExistingContact, value, _ => OnPropertyChanged(nameof(HeaderText)));
        }

        public string HeaderText => IsExistingContact ? "Edit details" : "Add details";

        public string CancelButtonText => IsExistingContact ? "Cancel" : "Back";

        /// <summary>
        /// Raising CanExecuteChanged on both commands disables Save and Back as soon as a save
        /// starts, and re-enables them when it ends.
        /// </summary>
        private bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                SaveCommand.RaiseCanExecuteChanged();
                BackCommand.RaiseCanExecuteChanged();
            }
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }

        /// <summary>
        /// Loads the contact the service returned on a conflict, and it becomes the new original,
        /// so its id and row versions are used on the next save. Display name and notes are
        /// replaced only when the returned value is non-blank; otherwise what the user typed is
        /// kept. Service, organisation, phone and website are overwritten even when null. The email
        /// address is not touched.
        /// </summary>
        private void _SetContact(EmailContact existingContact)
        {
            _originalContact = existingContact;
            IsExistingContact = existingContact.ExternalEmailContactId != null;

            Contact.DisplayName = existingContact.DisplayName.IsNullEmptyOrWhiteSpace()
                ? Contact.DisplayName
                : existingContact.DisplayName;
            Contact.Notes = existingContact.Notes.IsNullEmptyOrWhiteSpace()
                ? Contact.Notes
                : existingContact.Notes;
            Contact.Service = existingContact.Service;
            Contact.Organisation = existingContact.Institution;
            Contact.PhoneNumber = existingContact.PhoneNumber;
            Contact.WebsiteUrl = existingContact.WebsiteUrl;
        }

        private async Task _OnSave()
        {
            IsSaving = true;

            // Fields this form cannot edit, such as id, email address, organisation name, source
            // type, hidden flag and both row versions, come from _originalContact. The rest come
            // from Contact, whose Organisation fills the Institution slot.
            var editedContact = new EmailContact(
                _originalContact.ExternalEmailContactId,
                _originalContact.EmailAddress,
                Contact.DisplayName,
                _originalContact.OrganisationName,
                Contact.Service,
                Contact.Organisation,
                _originalContact.ContactSourceType,
                _originalContact.IsHidden,
                Contact.Notes,
                _originalContact.RowVersionBase64,
                _originalContact.OrganisationContactDataRowVersionBase64,
                Contact.PhoneNumber,
                Contact.WebsiteUrl);

            if (IsExistingContact)
            {
                await _UpdateExistingContact(editedContact);
            }
            else
            {
                await _AddContact(editedContact);
            }

            // Tracking runs after either branch, whatever its outcome. After a conflict,
            // _originalContact and _isExistingContact already hold the returned contact, so the
            // "changed" flags compare against it rather than against the starting contact.
            _tracker.TrackClinicianContactEditSave(
                isExistingContact: _isExistingContact,
                contactId: _originalContact.ExternalEmailContactId,
                hasService: editedContact.Service != null,
                serviceChanged: _originalContact.Service?.Id != editedContact.Service?.Id,
                hasOrganisation: editedContact.Institution != null,
                organisationChanged: _originalContact.Institution?.Id != editedContact.Institution?.Id,
                hasDisplayName: !editedContact.DisplayName.IsNullEmptyOrWhiteSpace(),
                displayNameChanged: _originalContact.DisplayName != editedContact.DisplayName,
                notesChanged: _originalContact.Notes != editedContact.Notes,
                postMessageSend: false,
                phoneNumberChanged: _originalContact.PhoneNumber != editedContact.PhoneNumber,
                websiteUrlChanged: _originalContact.WebsiteUrl != editedContact.WebsiteUrl);

            IsSaving = false;
        }

        private async Task _AddContact(EmailContact editedContact)
        {
            var addContactResult = await _externalEmailService.AddContact(editedContact);

            // On failure the error is shown and _onSave is not called, so the user stays on the
            // form with their edits.
            if (!addContactResult.Success)
            {
                await _ShowError(addContactResult.Error);
                return;
            }

            // On a conflict the returned contact is loaded for review instead of being saved. If
            // it has an id, the next Save takes the update path.
            if (addContactResult.IsConflict)
            {
                _SetContact(addContactResult.Result);
                return;
            }

            // Only a clean add hands the saved contact to the caller.
            _onSave(addContactResult.Result);
        }

        private async Task _UpdateExistingContact(EmailContact editedContact)
        {
            var result = await _externalEmailService.UpdateContact(editedContact);

            if (!result.Success)
            {
                await _ShowError(result.Error);
                return;
            }

            // An update has no conflict case; any success goes straight to the caller.
            _onSave(result.Result);
        }

        private async Task _OnBack()
        {
            // The back click is tracked before control passes to the caller's navigation.
            _tracker.TrackClickedBackInEditContactFlow();
            await _onBack();
        }

        private async Task _ShowError(string error)
        {
            // Shows the service's error text in a dialog whose single button reads OK.
            await _dialogService.CreateMessageDialog(
                "An error occurred when saving your contact",
                error, 
                MessageDialogStyle.Affirmative,
                ex => MessageDialogResult.Canceled,
                new MetroDialogSettings { DialogMessageFontSize = 12, AffirmativeButtonText = "OK" });
        }
    }
}
