/*
 * Declares the thread item wrappers for plain notes and for notes linked to an SMS, email or NHS
 * App message. The three link-note contents share one abstract base, which holds the link type, a
 * clinician URL and the per-user and per-group state arrays. Each subtype adds only the id of the
 * message it links to and fixes its own content type.
 */
using System;
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadNote : PatientThreadItem<PatientThreadContentNote>
    {
    }

    public class PatientThreadNhsAppMessageLinkNote : PatientThreadItem<PatientThreadContentNhsAppMessageLinkNote>
    {
    }

    public class PatientThreadSmsLinkNote : PatientThreadItem<PatientThreadContentSmsLinkNote>
    {
    }

    public class PatientThreadEmailLinkNote : PatientThreadItem<PatientThreadContentEmailLinkNote>
    {
    }

    /// <summary>
    /// Being abstract, this base is only ever created as one of the three subtypes, and each of
    /// those subtypes supplies its own content Type.
    /// </summary>
    public abstract class PatientThreadContentLinkNote : PatientThreadContent
    {
        /// <summary>
        /// Explicit numbers with None as 0 mean an unset LinkType reads as None, not as a real link
        /// kind.
        /// </summary>
        public enum NoteLinkType
        {
            None = 0,
            FailedDeliveryReceipt = 1,
            VideoConsult = 2,
            FallbackFailed = 3
        }

        public ImmutableArray<NoteUserState>? UserStates { get; set; }
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }
        public NoteLinkType LinkType { get; set; }
        public Uri ClinicianUrl { get; set; }
    }

    public class PatientThreadContentSmsLinkNote : PatientThreadContentLinkNote
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.SmsLinkNote;
        public string LinkedSmsId { get; set; }
    }

    public class PatientThreadContentEmailLinkNote : PatientThreadContentLinkNote
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientEmailLinkNote;
        public string LinkedEmailId { get; set; }
    }

    public class PatientThreadContentNhsAppMessageLinkNote : PatientThreadContentLinkNote
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.NhsAppMessageLinkNote;
        public string LinkedNhsAppMessageId { get; set; }
    }
}
