/*
 * Supplies fixed data so the patient thread host view can be drawn without services: a mock thread
 * list, a mock selected thread, mock folders and a footer. The constructor picks a loaded or an
 * unloaded state from a parsed flag and sets the footer, provider message and folder-loading flag
 * to match it. Every flag that shows or hides a panel is a constant true, and the analytics stream
 * yields no events.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientThread;
using Valvirel.Library.Extensions;
using Serilog;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientThreadHostMockViewModel : ViewModelBase, IPatientThreadHostViewModel
    {
        public string EmptyFolderWatermark { get; } = "You’ve cleared your inbox!";
        public string EmptyFolderIcon { get; } = "../Resources/patientThread-inbox-512.png";
        public string TeamName { get; } = "COVID-19 Monitoring";
        public string MembershipMessageText { get; } = "You have been added to this team to triage incoming messages. If you do not want to get notifications about messages in this folder, please turn off notifications above.";
        public IButtonBarViewModel SubfolderBar { get; } = new ButtonBarMockViewModel();

        public PatientThreadHostMockViewModel()
        {
            ThreadSummaryList = new ThreadSummaryListMockViewModel();
            SelectedThread = new PatientThreadMockViewModel();
            // The folders view model gets the mock folder set, latest-value observables seeded
            // with null and false, and an async callback that completes at once.
            Folders = new MessagingFoldersViewModel(
                PatientThreadFoldersMockViewModel.CreateFolders(),
                LatestValueObservable.Create<string>(null),
                () => Task.CompletedTask,
                LatestValueObservable.Create(false),
                false,
                false);

            // The parsed value picks one of two matching sets: the footer flags, the provider
            // message and IsSelectedFolderLoading move together, true or set in one branch and
            // false or null in the other.
            var loadedState = ParseValueExtensions.TryParseBool("true", true);

            if (loadedState)
            {
                SystemProviderMessage = "Some ALTATEC Message";
                Footer = new PatientThreadHostFooterMockViewModel()
                {
                    IsSystemLoaded = true,
                    ShowSystemLoading = true
                };
                IsSelectedFolderLoading = true;
            }
            else
            {
                SystemProviderMessage = null;
                Footer = new PatientThreadHostFooterMockViewModel()
                {
                    IsSystemLoaded = false,
                    ShowSystemLoading = false
                };
                IsSelectedFolderLoading = false;
            }
        }

        public IPatientThreadHostFooterViewModel Footer { get; }
        public string SystemProviderMessage { get; }
        public bool IsEnabled => true;
        public bool IsSelectedFolderLoading { get; }
        public MessagingFoldersViewModel Folders { get; }
        public IThreadSummaryListViewModel ThreadSummaryList { get; }
        public IPatientThreadViewModel SelectedThread { get; }
        public bool ShowPatientThread => true;
        public MessageTemplateSelectorComposeViewModel TemplateBrowser { get; }
        public bool ShowTemplateBrowser => true;
        public IAssignmentConfirmationViewModel AssignmentConfirmationViewModel { get; }
        public bool ShowMembershipMessage => true;
        public ICommand ConfirmMembershipCommand { get; }
        public Brush MembershipMessageBackgroundBrush => BrushesHelper.Yellow10;
        public ToggleButtonViewModel NotificationsToggle { get; }
        /// <summary>
        /// An empty observable completes without values, so subscribers here receive no analytics
        /// events.
        /// </summary>
        public IObservable<DeferredAnalyticEvent> GetObservableAnalyticsEvents() => Observable.Empty<DeferredAnalyticEvent>();
    }
}
