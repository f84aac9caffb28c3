/*
 * Shows one patient email conversation as a list item whose properties raise change notifications.
 * It can be built from explicit values or from a PatientEmailConversation. With a conversation, Id
 * and CaseReference are fixed at construction and everything else comes from UpdateFrom.
 * UpdateFrom can be called again on the same instance to refresh it in place. An extension method
 * decides whether a summary belongs in the Open, Done or Sent subfolder.
 */
using System;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail.ConversationList
{
    public class ConversationSummary : ViewModelBase, IConversationListItem
    {
        private string _patientId;
        private PatientIdentity _patientIdentity;
        private string _patientDisplayName;
        private string _assignedUserId;
        private string _assignedGroupId;
        private string _from;
        private string _to;
        private string _preview;
        private int _messageCount;
        private int _unreadCount;
        private DateTimeOffset _lastUpdated;
        private bool _hasIncoming;
        private bool _hasOutgoing;
        private bool _isArchived;

        public ConversationSummary(string id,
                                   string caseReference,
                                   string patientId,
                                   PatientIdentity patientIdentity,
                                   string patientDisplayName,
                                   string assignedUserId,
                                   string assignedGroupId,
                                   string from,
                                   string to,
                                   string preview,
                                   int messagesCount,
                                   int unreadCount,
                                   DateTimeOffset lastUpdated,
                                   bool hasIncoming,
                                   bool hasOutgoing,
                                   bool isArchived)
        {
            Id = id;
            CaseReference = caseReference;
            PatientId = patientId;
            PatientIdentity = patientIdentity;
            PatientDisplayName = patientDisplayName;
            AssignedUserId = assignedUserId;
            AssignedGroupId = assignedGroupId;
            From = from;
            To = to;
            Preview = preview;
            MessageCount = messagesCount;
            UnreadCount = unreadCount;
            LastUpdated = lastUpdated;
            HasIncoming = hasIncoming;
            HasOutgoing = hasOutgoing;
            IsArchived = isArchived;
        }

        /// <summary>
        /// Only Id and CaseReference are read directly. Later UpdateFrom calls therefore cannot
        /// change them.
        /// </summary>
        public ConversationSummary(PatientEmailConversation conversation)
        {
            Id = conversation.Id;
            CaseReference = conversation.CaseReference;
            UpdateFrom(conversation);
        }

        public string Id { get; }
        public string CaseReference { get; }

        public string PatientId
        {
            get => _patientId;
            private set => SetProperty(ref _patientId, value);
        }

        public PatientIdentity PatientIdentity
        {
            get => _patientIdentity;
            set => SetProperty(ref _patientIdentity, value);
        }

        public string PatientDisplayName
        {
            get => _patientDisplayName;
            private set => SetProperty(ref _patientDisplayName, value);
        }

        public string AssignedUserId
        {
            get => _assignedUserId;
            private set => SetProperty(ref _assignedUserId, value);
        }

        public string AssignedGroupId
        {
            get => _assignedGroupId;
            private set => SetProperty(ref _assignedGroupId, value);
        }

        public string From
        {
            get => _from;
            private set => SetProperty(ref _from, value);
        }

        public string To
        {
            get => _to;
            private set => SetProperty(ref _to, value);
        }

        public string Preview
        {
            get => _preview;
            private set => SetProperty(ref _preview, value);
        }

        public int MessageCount
        {
            get => _messageCount;
            private set => SetProperty(ref _messageCount, value);
        }

        public int UnreadCount
        {
            get => _unreadCount;
            // Settable from outside, unlike most properties here. A later UpdateFrom overwrites it
            // with a recount from the emails and events.
            set => SetProperty(ref _unreadCount, value);
        }

        public DateTimeOffset LastUpdated
        {
            get => _lastUpdated;
            private set => SetProperty(ref _lastUpdated, value);
        }

        public bool HasIncoming
        {
            get => _hasIncoming;
            private set => SetProperty(ref _hasIncoming, value);
        }

        public bool HasOutgoing
        {
            get => _hasOutgoing;
            private set => SetProperty(ref _hasOutgoing, value);
        }

        public bool IsArchived
        {
            get => _isArchived;
            // Settable from outside, so a summary can move between subfolders before the next
            // UpdateFrom recomputes it from the conversation.
            set => SetProperty(ref _isArchived, value);
        }

        /// <summary>
        /// Recomputes every mutable property from the conversation. SetProperty only notifies when
        /// a value actually changes.
        /// </summary>
        public void UpdateFrom(PatientEmailConversation conversation)
        {
            // First throws when the conversation has no emails, so at least one email is required.
            // When several emails share the latest SentTime, the one earliest in the array wins.
            var latestEmail = conversation.Emails.OrderByDescending(e => e.SentTime).First();
            // With no patient, PatientId, PatientIdentity and PatientDisplayName all become null.
            PatientId = conversation.Patient?.Key.ServerId;
            PatientIdentity = conversation.Patient?.PatientIdentity;
            PatientDisplayName = conversation.Patient?.PatientInfo.DisplayName;
            // At most one assignee id is set. Any other assignee type, or no assignee, leaves both
            // null.
            AssignedUserId = (conversation.Assignee as UserAssignee)?.User.Id;
            AssignedGroupId = (conversation.Assignee as UserGroupAssignee)?.UserGroup.Id;
            From = latestEmail.SenderName;
            To = latestEmail.RecipientName;
            // Line breaks are removed and the remaining pieces are joined with a space. For
            // example, "Hi\r\n\r\nThanks" splits into "Hi" and "Thanks", because the empty piece
            // between the breaks is dropped.
            Preview = latestEmail.MessageBody.MainMessage.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries).ToJoinedString(" ");
            MessageCount = conversation.Emails.Length;
            // Unread events count as well. For example, 2 unread emails plus 1 unread event gives
            // 3.
            UnreadCount = conversation.Emails.Count(e => e.IsUnread) + conversation.Events.Count(e => e.IsUnread);
            // Takes the later of the two times, treating a missing time as MinValue. For example,
            // 10:00 activity and 11:00 assignment give 11:00. If both are missing, the result is
            // MinValue.
            LastUpdated = (conversation.MostRecentTime ?? System.DateTimeOffset.MinValue) > (conversation.MostRecentAssignedTime ?? System.DateTimeOffset.MinValue)
                ? conversation.MostRecentTime ?? System.DateTimeOffset.MinValue
                : conversation.MostRecentAssignedTime ?? System.DateTimeOffset.MinValue;
            // These flags are true only when the matching most-recent time exists.
            HasIncoming = conversation.MostRecentIncomingTime != null;
            HasOutgoing = conversation.MostRecentOutgoingTime != null;
            IsArchived = conversation.IsArchived;
        }
    }

    public static class ConversationSummaryExtensions
    {
        /// <summary>
        /// Open requires not archived and some incoming mail. Done takes every archived
        /// conversation, and Sent takes any with outgoing mail whatever its archive state. So one
        /// archived conversation with outgoing mail falls into both Done and Sent. Any other
        /// Subfolder value throws.
        /// </summary>
        public static bool IncludesConversation(this Subfolder subfolder, ConversationSummary conversation)
        {
            switch (subfolder)
            {
                case Subfolder.Open:
                    return !conversation.IsArchived && conversation.HasIncoming;
                case Subfolder.Done:
                    return conversation.IsArchived;
                case Subfolder.Sent:
                    return conversation.HasOutgoing;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(subfolder), subfolder, null);
            }
        }
    }
}
