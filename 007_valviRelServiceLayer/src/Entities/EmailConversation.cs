using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    public enum EmailMessageType
    {
        Unknown,
        Incoming,
        Outgoing
    }

    public record EmailAttachment(string Id, string DisplayName);

    /// <summary>The parts of an email's text: a prefix, the message itself, and the quoted earlier messages.</summary>
    public record MessageBody(string MessagePrefix, string MainMessage, string PreviousMessages);

    /// <summary>One email of a clinician conversation, incoming or outgoing.</summary>
    public class EmailMessage
    {
        public EmailMessage(string recipientName, string senderName, MessageBody messageBody, string serverId, DateTimeOffset sentTime,
            bool? hasWrittenToRecord, DateTimeOffset? writtenToRecordTime, string writtenToRecordBy, bool hasRead,
            EmailMessageType emailMessageType, ImmutableArray<EmailAttachment> attachments, string valviRelUserId,
            string recipientEmail, string senderEmail)
        {
            RecipientName = recipientName;
            SenderName = senderName;
            MessageBody = messageBody;
            ServerId = serverId;
            SentTime = sentTime;
            HasWrittenToRecord = hasWrittenToRecord;
            WrittenToRecordTime = writtenToRecordTime;
            WrittenToRecordBy = writtenToRecordBy;
            HasRead = hasRead;
            EmailMessageType = emailMessageType;
            Attachments = attachments.IsDefault ? ImmutableArray<EmailAttachment>.Empty : attachments;
            ValviRelUserId = valviRelUserId;
            RecipientEmail = recipientEmail;
            SenderEmail = senderEmail;
        }

        public string RecipientName { get; }
        public string SenderName { get; }
        public MessageBody MessageBody { get; }
        public string ServerId { get; }
        public string UniqueId => $"{EmailMessageType} - {ServerId}";
        public DateTimeOffset SentTime { get; }
        public bool? HasWrittenToRecord { get; }
        public DateTimeOffset? WrittenToRecordTime { get; }
        public string WrittenToRecordBy { get; }
        public bool HasRead { get; }
        public bool IsUnread => !HasRead;
        public EmailMessageType EmailMessageType { get; }
        public ImmutableArray<EmailAttachment> Attachments { get; }
        public string ValviRelUserId { get; }
        public string RecipientEmail { get; }
        public string SenderEmail { get; }
    }

    /// <summary>Something that happened to a conversation, such as an assignment.</summary>
    public abstract class ConversationEvent
    {
        public interface IVisitor<out T>
        {
            T Visit(AssignedEvent assignedEvent);
            T Visit(UnknownEvent unknownEvent);
        }

        protected ConversationEvent(string id, DateTimeOffset raisedAt, bool isUnread)
        {
            Id = id;
            RaisedAt = raisedAt;
            IsUnread = isUnread;
        }

        public string Id { get; }
        public DateTimeOffset RaisedAt { get; }
        /// <summary>The current user has an unread notification for the event.</summary>
        public bool IsUnread { get; }

        public abstract T Accept<T>(IVisitor<T> visitor);
    }

    public class AssignedEvent : ConversationEvent
    {
        public AssignedEvent(string id, AssigneeBase assignedTo, DateTimeOffset raisedAt, bool isUnread, PatientThreadUser raisedBy, string notes)
            : base(id, raisedAt, isUnread)
        {
            AssignedTo = assignedTo;
            RaisedBy = raisedBy;
            Notes = notes;
        }

        public AssigneeBase AssignedTo { get; }
        public PatientThreadUser RaisedBy { get; }
        public string Notes { get; }

        public override T Accept<T>(IVisitor<T> visitor) => visitor.Visit(this);
    }

    public class UnknownEvent : ConversationEvent
    {
        public UnknownEvent(string id, DateTimeOffset raisedAt, bool isUnread) : base(id, raisedAt, isUnread) { }

        public override T Accept<T>(IVisitor<T> visitor) => visitor.Visit(this);
    }

    /// <summary>A clinician email conversation: its emails, events and assignee.</summary>
    public class EmailConversation
    {
        public EmailConversation(string id, string emailConversationId, string caseReference, string subject,
            ImmutableArray<EmailMessage>? emails, ImmutableArray<ConversationEvent> events, AssigneeBase assignee,
            bool isArchived, string rowVersion)
        {
            Id = id;
            EmailConversationId = emailConversationId;
            CaseReference = caseReference;
            Subject = subject;
            Emails = emails ?? ImmutableArray<EmailMessage>.Empty;
            Events = events.IsDefault ? ImmutableArray<ConversationEvent>.Empty : events;
            Assignee = assignee;
            IsArchived = isArchived;
            RowVersion = rowVersion;
        }

        public string Id { get; }
        public string EmailConversationId { get; }
        public string CaseReference { get; }
        public string Subject { get; }
        public ImmutableArray<EmailMessage> Emails { get; }
        public ImmutableArray<ConversationEvent> Events { get; }
        public AssigneeBase Assignee { get; }
        public bool IsArchived { get; }
        public string RowVersion { get; }
        public int UnreadCount => Emails.Count(x => x.IsUnread) + Events.Count(x => x.IsUnread);
    }

    /// <summary>A conversation with the patient it is about.</summary>
    public class PatientEmailConversation
    {
        public PatientEmailConversation(PatientThreadPatient patient, EmailConversation conversation)
        {
            Patient = patient;
            Conversation = conversation;
        }

        public PatientThreadPatient Patient { get; }
        public EmailConversation Conversation { get; }

        public string Id => Conversation.Id;
        public string EmailConversationId => Conversation.EmailConversationId;
        public string CaseReference => Conversation.CaseReference;
        public string Subject => Conversation.Subject;
        public ImmutableArray<EmailMessage> Emails => Conversation.Emails;
        public ImmutableArray<ConversationEvent> Events => Conversation.Events;
        public AssigneeBase Assignee => Conversation.Assignee;
        public bool IsArchived => Conversation.IsArchived;
        public string RowVersion => Conversation.RowVersion;
        public int UnreadCount => Conversation.UnreadCount;

        /// <summary>The newest email of either kind, incoming or outgoing; null with none.</summary>
        public DateTimeOffset? MostRecentTime => _Latest(Emails.Select(x => x.SentTime));
        public DateTimeOffset? MostRecentIncomingTime => _Latest(Emails.Where(x => x.EmailMessageType == EmailMessageType.Incoming).Select(x => x.SentTime));
        public DateTimeOffset? MostRecentOutgoingTime => _Latest(Emails.Where(x => x.EmailMessageType == EmailMessageType.Outgoing).Select(x => x.SentTime));
        public DateTimeOffset? MostRecentAssignedTime => _Latest(Events.OfType<AssignedEvent>().Select(x => x.RaisedAt));

        private static DateTimeOffset? _Latest(IEnumerable<DateTimeOffset> times) => times.Select(x => (DateTimeOffset?)x).Max();
    }
}
