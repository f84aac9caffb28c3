using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using valviRel.UI.Components.OverflowMenu;
using valviRel.UI.ContactBrowser;
using valviRel.UI.ExternalEmail.AddContact;
using valviRel.UI.Shared.Components.Buttons;
using valviRel.UI.Shared.Components.Forms;
using DynamicData.Binding;
using ReactiveUI;

namespace valviRel.UI.DesignerViewModels
{
    public class ContactBrowserMockViewModel : IContactBrowserViewModel
    {
        public bool IsLoadingContacts => false;
        public bool SolvelinIsLoading => true;
        public bool SolvelinIsEnabled => true;
        public string SendMessageButtonHelpText => "";

        public ObservableCollectionExtended<ContactViewModel> Contacts
        {
            get
            {
                // Rebuilt on every get, so two reads of Contacts never return the same collection
                // or the same ContactViewModel instances.
                var contacts = new ObservableCollectionExtended<ContactViewModel>();
                // The first sample fills every optional field, so the designer shows the telephone
                // and website rows; the second sample leaves them null to show the sparse layout.
                contacts.Add(
                    new ContactViewModel(
                        contactId: "id1",
                        primaryText: "Dr. Foo",
                        secondaryText: "foo@nhs.net",
                        summaryText: "Foo's Practice",
                        serviceType: "GP Practice",
                        serviceDescription: "Lorem ipsum dolor sit amet",
                        telephone: "012345 678900",
                        website: "https://www.practice-directory.example/",
                        organisationAddress: null,
                        patientPhoneNumber: "user@nhs.net",
                        onRemoveContact: _ => Task.CompletedTask,
                        index: 0));
                contacts.Add(
                    new ContactViewModel(
                        contactId: "id2",
                        primaryText: "Dr. Bar",
                        secondaryText: "bar@nhs.net",
                        summaryText: "Bar's Practice",
                        serviceType: "GP Practice",
                        serviceDescription: "",
                        telephone: null,
                        website: null,
                        organisationAddress: null,
                        patientPhoneNumber: "user@nhs.net",
                        onRemoveContact: _ => Task.CompletedTask,
                        index: 1));
                return contacts;
            }
        }

        public string ContactItemsDisplayCountText => "Results";
        /// <summary>
        /// This calls the Contacts getter again, so it returns a fresh "Dr. Foo" object that is not
        /// reference-equal to any item in a separately read Contacts or ContactsCollectionView.
        /// </summary>
        public ContactViewModel SelectedContactItem => Contacts.First();
        public NoContactsResultViewModel NoContactsResultViewModel => null;
        public bool ShowWelcomeCard => true;
        public ICommand ReadMoreCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand ComposeCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand AddContactCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand EditSelectedContactCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand ReportInvalidEmailCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        public ICommand RemoveContactCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        /// <summary>
        /// Unlike the other commands, this one is created once at construction, so every read
        /// returns the same instance.
        /// </summary>
        public ICommand DismissBannerCommand { get; } = new AsyncRelayCommand(() => Task.CompletedTask);
        public ContactBrowserViewModel.RhsDisplay CurrentRhsDisplay => ContactBrowserViewModel.RhsDisplay.ContactMetadata;
        public ContactBrowserViewModel.LhsDisplay CurrentLhsDisplay => ContactBrowserViewModel.LhsDisplay.ContactsList;
        public ICommand OpenContactWebsiteCommand => new AsyncRelayCommand(() => Task.CompletedTask);
        /// <summary>
        /// Each read wraps a newly built Contacts collection, so the view never shares items with a
        /// separately read Contacts or SelectedContactItem.
        /// </summary>
        public ListCollectionView ContactsCollectionView => new ListCollectionView(Contacts);
        public bool NoResults => false;

        public TextBoxViewModel SearchTextBox { get; } =
            new TextBoxViewModel("Search by service, organisation, name or email");

        public EmailPageViewModel AddContactEmailPage { get; } = new AddContact.EmailPageMockViewModel();
        public EditContactDetailsViewModel EditContactDetailsPage { get; } = new AddContact.EditContactDetailsMockViewModel();
    }
}
