/*
 * Declares the read-only state a patient-thread host view binds to: folders, the thread summary
 * list, the selected thread, a subfolder bar, a notifications toggle and membership messaging.
 * Every property is get-only, so implementations own all changes to this state.
 */
namespace valviRel.UI.PatientThread
{
    public interface IPatientThreadHostViewModel
    {
        bool IsEnabled { get; }
        IPatientThreadHostFooterViewModel Footer { get; }
        string SystemProviderMessage { get; }
        bool IsSelectedFolderLoading { get; }
        MessagingFoldersViewModel Folders { get; }
        string EmptyFolderWatermark { get; }
        string EmptyFolderIcon { get; }
        IThreadSummaryListViewModel ThreadSummaryList { get; }
        IPatientThreadViewModel SelectedThread { get; }
        bool ShowPatientThread { get; }
        IButtonBarViewModel SubfolderBar { get; }
        valviRel.UI.Shared.ToggleButtonViewModel NotificationsToggle { get; }
        string TeamName { get; }
        string MembershipMessageText { get; }
        bool ShowMembershipMessage { get; }
        System.Windows.Input.ICommand ConfirmMembershipCommand { get; }
        System.Windows.Media.Brush MembershipMessageBackgroundBrush { get; }

        /// <summary>
        /// Analytics come out as a stream that callers subscribe to, unlike the property-based
        /// members above.
        /// </summary>
        System.IObservable<DeferredAnalyticEvent> GetObservableAnalyticsEvents();
    }
}
