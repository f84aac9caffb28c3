/*
 * Holds one email in a conversation thread for display: addresses, body, a first-line preview,
 * attachments and record-save details. It starts with a "show more" button unless it is the last
 * email. Pressing that button allows the previous messages to be shown, and those can then be
 * toggled open or closed, with each toggle sent to analytics.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;
using valviRel.UI.ValueConverters;

namespace valviRel.UI.ExternalEmail
{
    public class EmailViewModel : ViewModelBase, IThreadItem
    {
        private bool _arePreviousMessagesVisible;
        private bool _isShowMoreButtonVisible;
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        public EmailViewModel(
            string uniqueId,
            string to,
            string from,
            DateTimeOffset? sendTime,
            ImmutableArray<EmailAttachmentViewModel> attachments,
            bool lastEmailInConversation,
            string currentMessage,
            string previousMessages,
            string messagePrefix,
            bool? hasWrittenToRecord,
            DateTimeOffset? writtenToRecordTime,
            string writtenToRecordBy)
        {
            To = to;
            From = from;
            Body = currentMessage;
            // The preview is the current message's first line, for example "Hi,\nResults attached"
            // gives "Hi,".
            TruncatedBody = currentMessage.SplitOnNewline()[0];
            PreviousMessages = previousMessages;
            // A missing send time becomes MinValue, so such an email orders before any dated one.
            HappenedAt = sendTime ?? DateTimeOffset.MinValue;
            TimeDisplay = DateTimeHelpers.ToDisplayDateAndTime(sendTime);
            Attachments = attachments;
            UniqueId = uniqueId;
            ArePreviousMessagesVisible = false;
            TogglePreviousMessages = new RelayCommand(_TogglePreviousMessages);
            MessagePrefix = messagePrefix;
            // The last email starts with the button hidden. If it has previous messages,
            // CanShowPreviousMessages is then true straight away.
            IsShowMoreButtonVisible = !lastEmailInConversation;
            ShowMore = new RelayCommand(_ShowMore);
            HasWrittenToRecord = hasWrittenToRecord ?? false;
            WrittenToRecordTime = writtenToRecordTime;
            WrittenToRecordBy = writtenToRecordBy;
        }

        public string To { get; }
        public string From { get; }
        public string Body { get; }
        public string TruncatedBody { get; }
        public string PreviousMessages { get; }
        public string MessagePrefix { get; }
        public DateTimeOffset HappenedAt { get; }
        public string TimeDisplay { get; }
        public ImmutableArray<EmailAttachmentViewModel> Attachments { get; }
        public string UniqueId { get; }
        public ICommand TogglePreviousMessages { get; }
        public ICommand ShowMore { get; }
        /// <summary>
        /// Computed from other state, so it raises no change of its own. _ShowMore raises it by
        /// hand.
        /// </summary>
        public bool CanShowPreviousMessages => !IsShowMoreButtonVisible && PreviousMessages != null;

        public bool HasWrittenToRecord { get; }
        public DateTimeOffset? WrittenToRecordTime { get; }
        public string WrittenToRecordBy { get; }

        public string WrittenToRecordInfoText
        {
            get
            {
                var savedToRecord = "Saved to record";
                // The name-and-time line is added only when both are present. Otherwise the text
                // is just "Saved to record".
                var savedToRecordAuditDetail = string.IsNullOrWhiteSpace(WrittenToRecordBy) || !WrittenToRecordTime.HasValue
                    ? string.Empty
                    : $"\r\n{WrittenToRecordBy} ({DateTimeHelpers.ToDisplayDateAndTime(WrittenToRecordTime)})";

                return savedToRecord + savedToRecordAuditDetail;
            }
        }

        public bool IsShowMoreButtonVisible
        {
            get => _isShowMoreButtonVisible;
            private set => SetProperty(ref _isShowMoreButtonVisible, value);
        }

        public bool ArePreviousMessagesVisible
        {
            get => _arePreviousMessagesVisible;
            private set => SetProperty(ref _arePreviousMessagesVisible, value);
        }

        private void _ShowMore()
        {
            IsShowMoreButtonVisible = false;
            OnPropertyChanged(nameof(CanShowPreviousMessages));
        }

        private void _TogglePreviousMessages()
        {
            ArePreviousMessagesVisible = !ArePreviousMessagesVisible;
            // Reports the state after the toggle, so opening the previous messages logs
            // "Expanded".
            _tracker.TrackToggledPreviousMessages(UniqueId, ArePreviousMessagesVisible ? "Expanded" : "Collapsed");
        }
    }
}
