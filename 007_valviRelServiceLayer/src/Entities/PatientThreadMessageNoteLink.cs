/*
 * Models a system-authored note that points at another message in the thread: a failed delivery
 * receipt, a failed fallback or a video consultation link. Instances come only from the three
 * static factories because the constructor is private. Each factory fixes LinkType, and only the
 * video factory carries a clinician URL. The content side is likewise built only through its
 * factories, which record the linked message id and whether it is an SMS, patient email or NHS App
 * message, and always mark the note as not from the current user. The text summary and the
 * notification string come from the same private switch.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities {
    public class PatientThreadMessageNoteLink : PatientThreadNoteBase<PatientThreadContentMessageNoteLink>
    {
        public enum MessageLinkType {
            None,
            FailedDeliveryReceipt,
            VideoConsult,
            FallbackFailed
        }

        /// <summary>
        /// Recomputed on every read as the moment 24 hours before now in UTC, so the cut-off moves
        /// with the clock.
        /// </summary>
        static DateTimeOffset _videoConsultExpiresAt => DateTimeOffset.UtcNow.AddHours(-24);
        
        public static PatientThreadMessageNoteLink CreateFailedDeliveryReceipt(string serverId, DateTimeOffset createdAt, PatientThreadContentMessageNoteLink message) => new PatientThreadMessageNoteLink    (
            serverId: serverId,
            createdAt: createdAt,
            message: message,
            linkType: MessageLinkType.FailedDeliveryReceipt,
            clinicianUrl: null
        );

        public static PatientThreadMessageNoteLink CreateFallbackFailed(string serverId, DateTimeOffset createdAt, PatientThreadContentMessageNoteLink message) => new PatientThreadMessageNoteLink    (
            serverId: serverId,
            createdAt: createdAt,
            message: message,
            linkType: MessageLinkType.FallbackFailed,
            clinicianUrl: null
        );

        public static PatientThreadMessageNoteLink CreateVideoConsult(string serverId, DateTimeOffset createdAt, PatientThreadContentMessageNoteLink message, Uri clinicianUrl) => new PatientThreadMessageNoteLink(
            serverId: serverId,
            createdAt: createdAt,
            message: message,
            linkType: MessageLinkType.VideoConsult,
            clinicianUrl: clinicianUrl
        );

        PatientThreadMessageNoteLink(string serverId, DateTimeOffset createdAt, PatientThreadContentMessageNoteLink message, MessageLinkType linkType, Uri clinicianUrl) : base(serverId, createdAt, message)
        {
            LinkType = linkType;
            ClinicianUrl = clinicianUrl;
        }
        
        public MessageLinkType LinkType
        { get; }

        public override string GetSenderDisplay() => "valviRel Bot";

        public Uri ClinicianUrl { get; }
        
        /// <summary>
        /// Hides only video consultation notes that are older than the 24-hour cut-off and no
        /// longer unread by the current user. Example: a note created 30 hours ago is hidden once
        /// read but stays visible while unread; one created 2 hours ago is always shown.
        /// </summary>
        public bool ShouldHideVideoConsultationNote() => LinkType == MessageLinkType.VideoConsult && CreatedAt < _videoConsultExpiresAt && !IsUnreadByCurrentUser();

        public override PatientThreadUser GetUserForReplyTag() => null;

        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => ImmutableArray<NoteSegment>.Empty;

        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary() => ImmutableArray.Create<NoteSegment>(new NoteTextSegment(_GetTextSummary()));

        /// <summary>
        /// Prefixes "New " to the shared summary, giving "New Video Consultation" or "New Failed
        /// Delivery Receipt"; it throws for None just as the summary does.
        /// </summary>
        public string GetNotificationDisplay() => "New " + _GetTextSummary();

        /// <summary>
        /// Both failure kinds share one label; None, the only other value, throws
        /// ArgumentOutOfRangeException, though none of the factories pass it.
        /// </summary>
        string _GetTextSummary()
        {
            switch (LinkType)
            {
                case MessageLinkType.FailedDeliveryReceipt:
                case MessageLinkType.FallbackFailed:
                    return "Failed Delivery Receipt";
                case MessageLinkType.VideoConsult:
                    return "Video Consultation";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public class PatientThreadContentMessageNoteLink : PatientThreadContentNoteBase {
        public enum MessageType {
            None,
            Sms,
            PatientEmail,
            NhsAppMessage
        }

        public static PatientThreadContentMessageNoteLink ForSmsNoteLink(ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates, string linkedSmsId) =>
            new PatientThreadContentMessageNoteLink(noteUserStates, noteUserGroupStates, linkedSmsId, MessageType.Sms);

        public static PatientThreadContentMessageNoteLink ForPatientEmailNoteLink(
            ImmutableArray<NoteUserState> noteUserStates, ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            string linkedEmailId
        ) =>
            new PatientThreadContentMessageNoteLink(noteUserStates, noteUserGroupStates, linkedEmailId,
                MessageType.PatientEmail);
       
        public static PatientThreadContentMessageNoteLink ForNhsAppMessageNoteLink(ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates, string linkedNhsAppMessageId) =>
            new PatientThreadContentMessageNoteLink(noteUserStates, noteUserGroupStates, linkedNhsAppMessageId, MessageType.NhsAppMessage);

        public override PatientThreadContentType Type { get; } = PatientThreadContentType.MessageNoteLink;

        /// <summary>
        /// Private, so the three factories above are its only callers, and the base always receives
        /// false for isFromCurrentUser.
        /// </summary>
        PatientThreadContentMessageNoteLink(
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            string linkedMessageId,
            MessageType linkedMessageType
        ) : base(
            false,
            noteUserStates,
            noteUserGroupStates
        )
        {
            LinkedMessageId = linkedMessageId;
            LinkedMessageType = linkedMessageType;
        }

        public string LinkedMessageId
        { get; }

        public MessageType LinkedMessageType
        { get; }
    }
}
