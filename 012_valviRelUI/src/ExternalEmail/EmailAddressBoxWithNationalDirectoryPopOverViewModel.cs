using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared.Components;
using valviRel.UI.Shared.Components.Forms;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// The "To" box when the national directory is on: what is typed is searched on the server
    /// (IContactSearchService, which also finds misspelt names), and the matches are offered in
    /// the pop-over; picking one fills in its address.
    /// </summary>
    public class EmailAddressBoxWithNationalDirectoryPopOverViewModel : ViewModelBase, IEmailAddressBoxWithDirectoryPopOverViewModel
    {
        private static readonly TimeSpan _searchDelay = TimeSpan.FromMilliseconds(300);
        private readonly Action<EmailContact> _onContactSelected;
        private readonly Subject<string> _searchTerms = new Subject<string>();
        private readonly NationalDirectoryResultsViewModel _results;
        private readonly IDisposable _disposable;
        private int _totalContactsCount;

        public EmailAddressBoxWithNationalDirectoryPopOverViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IContactSearchService contactSearchService,
            IExternalEmailService externalEmailService,
            string initialText,
            Action onTextChanged,
            Action onToFieldLostFocus,
            Action<EmailContact> onContactSelected,
            Func<bool> isSearchTermValid,
            Action fnOpenDirectory)
        {
            _onContactSelected = onContactSelected;
            _results = new NationalDirectoryResultsViewModel(new RelayCommand<EmailContact>(_SelectContact), new RelayCommand(fnOpenDirectory), isSearchTermValid);
            PopOver = new PopOverViewModel(_results);
            TextBox = new TextBoxViewModel(
                placeholderText: "Search email, name, organisation or service",
                text: initialText,
                onLostKeyboardFocus: onToFieldLostFocus,
                onTextChanged: text =>
                {
                    // Any edit drops the picked contact: the text may no longer be its address.
                    PickedContactFromDirectory = false;
                    onTextChanged();
                    _searchTerms.OnNext(text);
                    return Task.CompletedTask;
                },
                onClearTapped: ClearTextBox);

            // Only the newest term's answer is shown; a blank term lists every contact.
            _disposable = new CompositeDisposable(
                _searchTerms
                    .Throttle(_searchDelay, schedulerProvider.ThreadPool)
                    .Select(term => Observable.FromAsync(token => contactSearchService.SearchContacts(term, null, false, token)))
                    .Switch()
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(result =>
                    {
                        _results.Contacts = result.MatchingContacts.IsDefault ? ImmutableArray<EmailContact>.Empty : result.MatchingContacts;
                        TotalContactsCount = result.TotalOrganisationContacts;
                        PopOver.Open(animate: false);
                    }),
                _searchTerms);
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

        public bool PickedContactFromDirectory { get; set; }

        public int FilteredContactsCountWhenContactSelected { get; set; }

        public int TotalContactsCount
        {
            get => _totalContactsCount;
            private set => SetProperty(ref _totalContactsCount, value);
        }

        public RelayCommand<EmailContact> ContactClickedCommand => _results.ContactClickedCommand;

        public EmailContact SelectedContact { get; private set; }

        public ITextBoxViewModel TextBox { get; }

        public IPopOverViewModel PopOver { get; }

        /// <summary>
        /// Only the contacts of the latest search are known here.
        /// </summary>
        public EmailContact TryGetDirectoryContact(string emailAddress) =>
            _results.Contacts.FirstOrDefault(x => string.Equals(x.EmailAddress, emailAddress, StringComparison.InvariantCultureIgnoreCase));

        public void ClearTextBox()
        {
            SelectedContact = null;
            Text = string.Empty;
            _onContactSelected(null);
        }

        public void Dispose() => _disposable.Dispose();

        private void _SelectContact(EmailContact contact)
        {
            FilteredContactsCountWhenContactSelected = _results.Contacts.Length;
            Text = contact?.EmailAddress;
            // Set after the text, whose change clears the flag.
            SelectedContact = contact;
            PickedContactFromDirectory = contact != null;
            PopOver.Close();
            _onContactSelected(contact);
        }
    }

    /// <summary>
    /// The pop-over's content: the contacts the server found, and the way to the full directory.
    /// </summary>
    public class NationalDirectoryResultsViewModel : ViewModelBase
    {
        private readonly Func<bool> _isSearchTermValid;
        private ImmutableArray<EmailContact> _contacts = ImmutableArray<EmailContact>.Empty;

        public NationalDirectoryResultsViewModel(RelayCommand<EmailContact> contactClickedCommand, ICommand openDirectoryCommand, Func<bool> isSearchTermValid)
        {
            ContactClickedCommand = contactClickedCommand;
            OpenDirectoryCommand = openDirectoryCommand;
            _isSearchTermValid = isSearchTermValid;
        }

        public ImmutableArray<EmailContact> Contacts
        {
            get => _contacts;
            set => SetPropertyWithAction(ref _contacts, value, _ => OnPropertyChanged(nameof(CanUseTypedAddress)));
        }

        /// <summary>
        /// A typed address that is valid can be used as it is, even when no contact matches.
        /// </summary>
        public bool CanUseTypedAddress => _isSearchTermValid();

        public RelayCommand<EmailContact> ContactClickedCommand { get; }

        public ICommand OpenDirectoryCommand { get; }
    }
}
