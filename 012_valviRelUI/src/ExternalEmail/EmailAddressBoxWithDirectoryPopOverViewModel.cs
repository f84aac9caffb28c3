/*
 * Backs an email address text box whose pop-over shows a directory of contacts. It subscribes to
 * the external email service for contacts and subscribed directories, handles their updates on the
 * dispatcher, and rebuilds the DirectoryViewModel when they change while the directory is the
 * pop-over content, and on every click in the box. Picking a contact writes its address into the
 * box, closes the pop-over and reports the contact through the onContactClicked callback. Editing
 * a contact opens a modal dialog and then shows the contact card in the pop-over. Dispose ends
 * both subscriptions and the current directory.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Helpers;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.UI.ExternalEmail.AddContact;
using valviRel.UI.ExternalEmail.ContactCard;
using valviRel.UI.Shared.Components;
using valviRel.UI.Shared.Components.Forms;
using valviRel.UI.Shared.Dialogs;
using valviRel.UI.ValueConverters;

namespace valviRel.UI.ExternalEmail
{
    public class EmailAddressBoxWithDirectoryPopOverViewModel : ViewModelBase, IEmailAddressBoxWithDirectoryPopOverViewModel, IDisposable
    {
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IExternalEmailService _externalEmailService;
        private readonly IDisposable _disposable;
        private readonly ISettingsService _settingsService;
        private readonly IDialogService _dialogService;
        private readonly IFuzzySearchService _fuzzySearchService;
        private readonly Action _onTextCleared;
        private readonly ContactCardViewModel _contactCardViewModel;

        private readonly Action<EmailContact> _onSelectContact;
        private readonly Func<bool> _isSearchTermValid;
        private readonly Func<bool> _getHasScannedContacts;

        /// <summary>
        /// Every contact the service publishes, unfiltered. _GetContacts narrows this for display,
        /// while TryGetDirectoryContact searches all of it.
        /// </summary>
        private ImmutableArray<EmailContact> _allContacts = ImmutableArray<EmailContact>.Empty;
        private ImmutableArray<valviRel.Shared.DTO.ExternalEmail.Directory> _subscribedDirectories = ImmutableArray<valviRel.Shared.DTO.ExternalEmail.Directory>.Empty;
        private IPopOverViewModel _popOver;
        /// <summary>
        /// Latches after the first tracked keystroke, so typing is reported to analytics at most
        /// once per instance.
        /// </summary>
        private bool _trackedTextBoxKeyDown;
        private string _organisationDirectoryId;
        private DirectoryViewModel _directory;

        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        public EmailAddressBoxWithDirectoryPopOverViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IExternalEmailService externalEmailService,
            ISettingsService settingsService,
            IDialogService dialogService,
            IUriOpenerService uriOpenerService,
            IFuzzySearchService fuzzySearchService,
            Func<string, bool> isSecureEmailFn,
            string initialText,
            Action onTextChanged,
            Action onTextCleared,
            Action<EmailContact> onContactClicked,
            Func<bool> getHasScannedContacts,
            Action onToFieldLostFocus,
            Func<bool> isSearchTermValid,
            Func<string, bool> isUrlValidSecureFn)
        {
            _settingsService = settingsService;
            _dialogService = dialogService;
            IsSecureEmailFn = isSecureEmailFn;
            _onTextCleared = onTextCleared;
            _schedulerProvider = schedulerProvider;
            _externalEmailService = externalEmailService;
            _fuzzySearchService = fuzzySearchService;
            _getHasScannedContacts = getHasScannedContacts;
            _isSearchTermValid = isSearchTermValid;
            _onSelectContact = onContactClicked;
            IsUrlValidSecureFn = isUrlValidSecureFn;
            PickedContactFromDirectory = false;

            // The first directory has no contacts and a null search term. Its indicator is ""
            // because _subscribedDirectories is still empty, so no organisation directory is
            // found. Real data arrives through the subscriptions below and is applied by
            // _RefreshDirectory.
            _directory = new DirectoryViewModel(_schedulerProvider, _externalEmailService, _dialogService, _fuzzySearchService, IsSecureEmailFn, ImmutableArray<EmailContact>.Empty, null, _GenerateDirectoryIndicator(), _SelectContact, _OnSelectNonContact, _isSearchTermValid, IsUrlValidSecureFn);
            PopOver = new PopOverViewModel(_directory);

            TextBox = new TextBoxViewModel(
                placeholderText: "Search email, name, organisation or service",
                text: initialText,
                readOnly: false,
                onKeyDown: _OnTextBoxKeyDown,
                onLostKeyboardFocus: onToFieldLostFocus,
                onMouseLeftButtonDown: _OnMouseLeftButtonDown,
                onTextChanged: _ => {
                        // This reads the _directory field each time it runs, so the search term
                        // goes to whichever directory is current after a refresh. It also resets
                        // PickedContactFromDirectory, which is why _SelectContact sets the text
                        // before raising that flag.
                        _directory.SearchTerm = Text;
                        PickedContactFromDirectory = false;
                        onTextChanged();

                        return Task.CompletedTask;
                    },
                onClearTapped: ClearTextBox,
                getInnerRightIcon: () => SvgIconsHelper.GetIcon("Line.Chevron.Down", BrushesHelper.GreyScale.Metal),
                getInnerLeftIcon: null);
            _contactCardViewModel = new ContactCardViewModel(
                _RefreshDirectory,
                _SelectContact,
                _EditContact,
                externalEmailService,
                uriOpenerService,
                _schedulerProvider);

            // ObserveOn moves both handlers onto the dispatcher, because they replace pop-over
            // content and other bound state.
            var subContactChanges = _externalEmailService
                .GetObservableAllExternalContacts()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(_OnContactsUpdated);

            var subDirectorySubscriptionChanges = _externalEmailService
                .GetObservableSubscribedDirectories()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(x => _OnSubscribedDirectoriesUpdated(x.Item1, x.Item2));

            // This is called only after the subscription above is in place, so any update it
            // causes reaches _OnSubscribedDirectoriesUpdated.
            _externalEmailService.TriggerSubscribedDirectoriesUpdate();

            // _directory is the field's value at dispose time, which is the latest one built by
            // _RefreshDirectory. Earlier instances were disposed there as they were replaced.
            _disposable = Disposable.Create(() =>
            {
                subContactChanges.Dispose();
                subDirectorySubscriptionChanges.Dispose();
                _directory.Dispose();
            });
        }

        private Func<string, bool> IsSecureEmailFn { get; }

        private Func<string, bool> IsUrlValidSecureFn { get; }

        public void Dispose()
        {
            _disposable?.Dispose();
        }

        /// <summary>
        /// Counts only visible contacts whose source type is EmailContact. The filter is recomputed
        /// on every read.
        /// </summary>
        public int TotalContactsCount => _GetContacts().Length;
        /// <summary>
        /// Comes from the current directory, so a different command instance is returned after each
        /// refresh.
        /// </summary>
        public RelayCommand<EmailContact> ContactClickedCommand => _directory.ContactClickedCommand;
        public bool PickedContactFromDirectory { get; set; }

        public int FilteredContactsCountWhenContactSelected { get; set; }

        public ITextBoxViewModel TextBox { get; }

        public IPopOverViewModel PopOver
        {
            get => _popOver;
            private set => SetProperty(ref _popOver, value);
        }

        public string Text
        {
            get => TextBox.Text;
            set => TextBox.Text = value;
        }

        public bool InErrorState
        {
            get => TextBox.InErrorState;
            set => TextBox.InErrorState = value;
        }

        /// <summary>
        /// Matches case-insensitively against all contacts, including hidden ones and other source
        /// types. It returns null when nothing matches.
        /// </summary>
        public EmailContact TryGetDirectoryContact(string emailAddress) =>
            _allContacts.FirstOrDefault(x => x.EmailAddress.Equals(emailAddress, StringComparison.InvariantCultureIgnoreCase));

        public EmailContact SelectedContact { get; private set; }

        /// <summary>
        /// Reports no selected contact through both callbacks but does not change Text or
        /// SelectedContact here. The pop-over closes if scanned contacts exist; otherwise it opens
        /// so the directory can be browsed.
        /// </summary>
        public void ClearTextBox()
        {
            _tracker.TrackClinicianContactSearchClear();
            PickedContactFromDirectory = false;
            _onSelectContact(null);
            _onTextCleared();

            if (_getHasScannedContacts())
                PopOver.Close();
            else
                PopOver.Open();
        }

        private void _EditContact(EmailContact contact)
        {
            // Saving shows the edited contact's card, then closes the dialog. Cancelling only
            // closes it.
            _dialogService.CreateAndShowModalDialog(
                "Edit contact",
                dialog => new EditContactDetailsViewModel(
                    contact,
                    _schedulerProvider,
                    _externalEmailService,
                    _dialogService,
                    _tracker,
                    (editedContact) =>
                    {
                        _ShowContactDetails(editedContact);
                        dialog.Close();
                    },
                    () =>
                    {
                        dialog.Close();
                        return Task.CompletedTask;
                    },
                    IsUrlValidSecureFn));

            // Reopens the pop-over without animation once the dialog call returns.
            PopOver.Open(animate: false);
        }

        /// <summary>
        /// The directory is rebuilt only while it is on show. If the contact card is displayed, the
        /// new contacts wait for the next refresh, from a click or from the card.
        /// </summary>
        private void _OnContactsUpdated(ImmutableArray<EmailContact> contacts)
        {
            _allContacts = contacts;

            if (PopOver.ContentViewModel is DirectoryViewModel)
            {
                _RefreshDirectory();
            }
        }

        private void _OnSubscribedDirectoriesUpdated(ImmutableArray<valviRel.Shared.DTO.ExternalEmail.Directory> directories, string organisationDirectoryId)
        {
            _subscribedDirectories = directories;
            _organisationDirectoryId = organisationDirectoryId;

            if (PopOver.ContentViewModel is DirectoryViewModel)
            {
                _RefreshDirectory();
            }
        }

        /// <summary>
        /// Builds a new directory from the filtered contacts, using the current Text as its search
        /// term. It is put into the pop-over before the old one is disposed, so the pop-over never
        /// holds a disposed view model.
        /// </summary>
        private void _RefreshDirectory()
        {
            var contacts = _GetContacts();
            var directoryIndicator = _GenerateDirectoryIndicator();

            var previousDirectory = _directory;
            _directory = new DirectoryViewModel(_schedulerProvider, _externalEmailService, _dialogService, _fuzzySearchService, IsSecureEmailFn, contacts, Text, directoryIndicator, _SelectContact, _OnSelectNonContact, _isSearchTermValid, IsUrlValidSecureFn);
            PopOver.ContentViewModel = _directory;
            previousDirectory?.Dispose();
        }

        /// <summary>
        /// Covers a choice in the directory that is not a contact. Any selected contact is reported
        /// cleared and the pop-over closes.
        /// </summary>
        private void _OnSelectNonContact()
        {
            _onSelectContact(null);
            PopOver.Close();
        }

        /// <summary>
        /// Swaps the pop-over content to the card. It opens without animation only if it was
        /// closed, so an open pop-over does not replay its animation.
        /// </summary>
        private void _ShowContactDetails(EmailContact contact)
        {
            _contactCardViewModel.ShowContact(contact);
            PopOver.ContentViewModel = _contactCardViewModel;

            if (!PopOver.IsOpen)
                PopOver.Open(animate: false);
        }

        private void _SelectContact(EmailContact contact)
        {
            // Captured before the text changes below, so it records the list size the user chose
            // from.
            FilteredContactsCountWhenContactSelected = _directory.ContactsListView.Count;
            TextBox.Text = contact.EmailAddress;
            PopOver.Close();

            SelectedContact = contact;
            // Must come after TextBox.Text is set, because the text-changed handler resets this
            // flag to false.
            PickedContactFromDirectory = true;
            _onSelectContact(contact);
        }

        /// <summary>
        /// Keeps only visible contacts whose source type is EmailContact, for example dropping
        /// hidden ones.
        /// </summary>
        private ImmutableArray<EmailContact> _GetContacts()
        {
            return _allContacts
                .Where(c => c.ContactSourceType == valviRel.ServiceLayer.Entities.EmailContactSourceType.EmailContact)
                .Where(c => c.IsHidden == false)
                .ToImmutableArray();
        }

        /// <summary>
        /// Builds the label naming the subscribed directories, starting with the organisation's
        /// own. It returns "" if that directory is not subscribed. SingleOrDefault throws if two
        /// directories share its id. The switch never sees a length of 0, since the organisation
        /// directory was found.
        /// </summary>
        private string _GenerateDirectoryIndicator()
        {
            var organisationDirectory = _subscribedDirectories.SingleOrDefault(x => x.Id == _organisationDirectoryId);
            if (organisationDirectory == null) return "";

            switch (_subscribedDirectories.Length)
            {
                case 1:
                    return organisationDirectory.Name;
                // With two directories this gives "Org + Other". If the result is over 60
                // characters, each name is truncated to 24.
                case 2:
                    var otherDirectory = _subscribedDirectories.Single(x => x.Id != _organisationDirectoryId).Name;

                    var directoryName = organisationDirectory.Name + " + " + otherDirectory;

                    if (directoryName.Length > 60)
                    {
                        directoryName = organisationDirectory.Name.TruncateSafe(24, false) + " + " + otherDirectory.TruncateSafe(24, false);
                    }

                    return directoryName;
                // With three or more, N is Length minus 2. For example, 3 directories give "Org,
                // First + 1 other" and 4 give "Org, First + 2 others". Each name is truncated to
                // 14 if the whole label exceeds 60 characters.
                default:
                    var firstOtherDirectory = _subscribedDirectories.First(x => x.Id != _organisationDirectoryId).Name;

                    int otherDirectoriesCount = _subscribedDirectories.Length - 2;

                    string extraDirectorySuffix = otherDirectoriesCount > 1 ? "s" : "";

                    var multipleDirectoriesName = $"{organisationDirectory.Name}, {firstOtherDirectory} + {otherDirectoriesCount} other{extraDirectorySuffix}";

                    if (multipleDirectoriesName.Length > 60)
                    {
                        multipleDirectoriesName = organisationDirectory.Name.TruncateSafe(14, false) + ", " + firstOtherDirectory.TruncateSafe(14, false) + " + " + $"{otherDirectoriesCount} other{extraDirectorySuffix}";
                    }

                    return multipleDirectoriesName;
            }
        }

        /// <summary>
        /// Every click rebuilds the directory, so the pop-over goes back to the list even when a
        /// contact card was showing.
        /// </summary>
        private void _OnMouseLeftButtonDown()
        {
            _RefreshDirectory();

            // Acts as a toggle only when the box is empty, the pointer is over its icon and the
            // pop-over is open. Any other click opens it.
            if (Text.IsNullOrEmpty() && TextBox.IconHasMouseOver && PopOver.IsOpen)
            {
                PopOver.Close();
            }
            else
            {
                PopOver.Open();
            }

            var contacts = _GetContacts();
            var contactsWithoutService = contacts.Count(c => c.Service == null);
            // Reports the filtered contact count, how many have no service, and the subscribed
            // directory count minus one; for example, 3 subscriptions give 2.
            _tracker.TrackViewedDirectory(totalNumberOfContacts: contacts.Length, contactsWithNoService: contactsWithoutService, sharedDirectoriesCount: _subscribedDirectories.Length - 1);
        }

        private void _OnTextBoxKeyDown(Key key, ModifierKeys modifierKeys)
        {
            // Ignores keys pressed with Ctrl, Alt or other non-Shift modifiers, so shortcuts are
            // not counted as typing.
            if (KeyHelpers.ModifiersKeysOtherThanShift(modifierKeys))
                return;

            if (KeyHelpers.IsCharacterOrDigit(key) && !_trackedTextBoxKeyDown)
            {
                _tracker.TrackExternalEmailTypedInSendToField(DirectoryType.ComponentDirectory.ToString());
                _trackedTextBoxKeyDown = true;
            }
        }
    }
}
