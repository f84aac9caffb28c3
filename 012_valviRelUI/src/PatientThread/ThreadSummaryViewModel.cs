using System;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Patient;
using valviRel.UI.Shared;
using valviRel.UI.ValueConverters;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// One row of the thread list: the patient, the item that represents the conversation (its
    /// sender, text and date), unread count, draft, done and urgent marks, and the Done / Re-Open
    /// button shown while the pointer is over the row. Selecting the row calls back the host with
    /// whether the user clicked it.
    /// </summary>
    public class ThreadSummaryViewModel : ViewModelBase, IDisposable
    {
        private const string _doneText = "Done";
        private const string _reOpenText = "Re-Open";

        private readonly Action<ThreadSummaryViewModel, bool> _fnOnSelected;
        private readonly PatientThreadItem _displayItem;
        private readonly DateTimeOffset? _displayTime;
        private bool _isSelected;
        private bool _isDone;
        private bool _isUrgent;
        private bool _isTileHighlighted;

        public static ThreadSummaryViewModel Create(
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            string patientName,
            int? unreadCount,
            DateTimeOffset? displayTime,
            PatientThreadItem displayItem,
            PatientThreadFolder folder,
            bool isPrivacyModeEnabled,
            ButtonSpinnerViewModel changeDoneButton,
            Action<ThreadSummaryViewModel, bool> fnOnSelected,
            bool isCurrentPatient,
            bool hasDraft,
            bool isSelected,
            bool isDone,
            bool isUrgent) =>
            new ThreadSummaryViewModel(patient, identity, patientName, unreadCount, displayTime, displayItem, folder,
                isPrivacyModeEnabled, changeDoneButton, fnOnSelected, isCurrentPatient, hasDraft, isSelected, isDone, isUrgent);

        /// <summary>
        /// The row that starts a new conversation with the folder's patient: nothing sent yet, so
        /// no item, date, unread count or Done button.
        /// </summary>
        public static ThreadSummaryViewModel CreateForNewTicket(
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            PatientThreadFolder folder,
            bool isSelected,
            Action<ThreadSummaryViewModel, bool> fnOnSelected,
            bool isPrivacyModeEnabled) =>
            new ThreadSummaryViewModel(patient, identity, patient?.Name, null, null, null, folder,
                isPrivacyModeEnabled, null, fnOnSelected, false, false, isSelected, false, false);

        private ThreadSummaryViewModel(
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            string patientName,
            int? unreadCount,
            DateTimeOffset? displayTime,
            PatientThreadItem displayItem,
            PatientThreadFolder folder,
            bool isPrivacyModeEnabled,
            ButtonSpinnerViewModel changeDoneButton,
            Action<ThreadSummaryViewModel, bool> fnOnSelected,
            bool isCurrentPatient,
            bool hasDraft,
            bool isSelected,
            bool isDone,
            bool isUrgent)
        {
            Patient = patient;
            Identity = identity;
            // Privacy mode keeps patient names off the screen.
            PatientName = isPrivacyModeEnabled ? string.Empty : patientName ?? string.Empty;
            UnreadCount = unreadCount;
            _displayTime = displayTime;
            _displayItem = displayItem;
            Folder = folder;
            ChangeDoneButton = changeDoneButton;
            _fnOnSelected = fnOnSelected;
            IsCurrentPatient = isCurrentPatient;
            HasDraft = hasDraft;
            _isSelected = isSelected;
            _isUrgent = isUrgent;
            SenderDisplay = displayItem?.GetSenderDisplay() ?? string.Empty;
            Message = displayItem != null
                ? TaggingViewModel.CreateReadonly(displayItem.GetSegmentsForTextSummary().ToSections())
                : null;
            ChangeDoneState(isDone);
        }

        public PatientThreadPatient Patient { get; }
        public PatientTicketIdentity Identity { get; }
        public PatientThreadFolder Folder { get; }
        public string PatientName { get; }
        public string SenderDisplay { get; }
        public TaggingViewModel Message { get; }
        public string DateDisplay => _displayTime.ToSummaryDateDisplay();
        public int? UnreadCount { get; }
        public bool HasUnread => UnreadCount > 0;
        public bool IsRead => !HasUnread;
        public bool IsCurrentPatient { get; }
        public bool HasDraft { get; }
        public ButtonSpinnerViewModel ChangeDoneButton { get; }

        public bool IsSelected
        {
            get => _isSelected;
            private set => SetProperty(ref _isSelected, value);
        }

        public bool IsDone
        {
            get => _isDone;
            private set => SetProperty(ref _isDone, value);
        }

        public bool IsUrgent
        {
            get => _isUrgent;
            private set => SetProperty(ref _isUrgent, value);
        }

        /// <summary>
        /// The row is highlighted while the pointer is over it, but not while it is on the row's
        /// Done / Re-Open button.
        /// </summary>
        public bool IsTileHighlighted
        {
            get => _isTileHighlighted;
            private set => SetProperty(ref _isTileHighlighted, value);
        }

        public void ChangeDoneState(bool isDone)
        {
            IsDone = isDone;
            // The list view finds the button by these two texts.
            if (ChangeDoneButton != null) ChangeDoneButton.Text = isDone ? _reOpenText : _doneText;
        }

        public void ChangeUrgentState(bool isUrgent) => IsUrgent = isUrgent;

        /// <summary>
        /// The Done / Re-Open button shows only while the pointer is over the row.
        /// </summary>
        public void UpdateVisibility(bool isContextOverTile, bool isMouseOverButton)
        {
            if (ChangeDoneButton != null) ChangeDoneButton.Visible = isContextOverTile;
            IsTileHighlighted = isContextOverTile && !isMouseOverButton;
        }

        public void MarkSelected(bool fromUserClick)
        {
            IsSelected = true;
            _fnOnSelected?.Invoke(this, fromUserClick);
        }

        public void MarkDeselected() => IsSelected = false;

        public bool Matches(PatientIdentity patient, TicketIdentity ticket) =>
            (Patient?.IdentifiesSamePatient(patient) ?? false) && (Identity?.TicketIdentity).EqualsSafe(ticket);

        public bool AreSameIdentity(ThreadSummaryViewModel other) => Identity.EqualsSafe(other?.Identity);

        /// <summary>
        /// Same row content: an update with the same details keeps the row already shown.
        /// </summary>
        public bool AreSameDetails(ThreadSummaryViewModel other) =>
            other != null
            && PatientName == other.PatientName
            && SenderDisplay == other.SenderDisplay
            && _displayTime == other._displayTime
            && _displayItem?.UniqueId == other._displayItem?.UniqueId
            && UnreadCount == other.UnreadCount
            && IsCurrentPatient == other.IsCurrentPatient
            && HasDraft == other.HasDraft
            && IsDone == other.IsDone
            && IsUrgent == other.IsUrgent
            && IsSelected == other.IsSelected;

        public void Dispose()
        {
        }
    }
}
