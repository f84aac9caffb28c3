/*
 * Turns each kind of patient-thread item into a transport tagged with its content type, then into
 * a PatientThreadItemUpdate. Every public ToUpdate overload funnels into one private builder. That
 * builder reads the item's organisation id, lists the patient as a referenced patient only when it
 * carries an external identity, and always passes an empty workspace list. Other helpers gather
 * the user and user-group ids an item mentions into null-free sets. TicketSummary helpers either
 * merge an update into a summary in place, or set a flag or assignee on the result of a JSON-based
 * clone.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;
using valviRel.ServiceLayer.Services.PatientThreadService;
namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// Holds no state; each method works only from its arguments.
    /// </summary>
    public static class PatientThreadStubExtensions
    {
        /// <summary>
        /// Each ToTransport overload sets Type and the one payload property that matches it,
        /// leaving every other payload property at its default. Readers of a transport must
        /// therefore switch on Type to find the populated member. A new item kind needs a content
        /// type value, a property and an overload in this same pattern.
        /// </summary>
        public static PatientThreadItemTransport ToTransport(this PatientThreadNote note) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.Note,
                Note = note
            };

        public static PatientThreadItemTransport ToTransport(this PatientThreadSMS sms) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.Sms,
                Sms = sms
            };

        /// <summary>
        /// Email items use the PatientEmail content type and property, not a plain Email one.
        /// </summary>
        public static PatientThreadItemTransport ToTransport(this PatientThreadEmail email) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.PatientEmail,
                PatientEmail = email
            };
        
        public static PatientThreadItemTransport ToTransport(this PatientThreadNhsAppMessage nhsAppMessage) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.NhsAppMessage,
                NhsAppMessage = nhsAppMessage
            };

        /// <summary>
        /// Link notes get their own content types, separate from the message kinds they sit beside,
        /// so SmsLinkNote is never reported as Sms.
        /// </summary>
        public static PatientThreadItemTransport ToTransport(this PatientThreadSmsLinkNote note) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.SmsLinkNote,
                SmsLinkNote = note
            };

        public static PatientThreadItemTransport ToTransport(
            this PatientThreadEmailLinkNote emailLinkNote) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.PatientEmailLinkNote,
                PatientEmailLinkNote = emailLinkNote
            };

        public static PatientThreadItemTransport ToTransport(
            this PatientThreadNhsAppMessageLinkNote nhsAppMessageLinkNote) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.NhsAppMessageLinkNote,
                NhsAppMessageLinkNote = nhsAppMessageLinkNote
            };

        public static PatientThreadItemTransport ToTransport(this PatientThreadFloreyResponseNote note) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.FloreyResponseNote,
                FloreyResponseNote = note
            };

        /// <summary>
        /// The content type and property names here carry the PatientThread prefix, unlike most
        /// other overloads.
        /// </summary>
        public static PatientThreadItemTransport ToTransport(this PatientThreadTriageRequestNote note) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.PatientThreadTriageRequestNote,
                PatientThreadTriageRequestNote = note
            };

        public static PatientThreadItemTransport ToTransport(
            this PatientThreadTicketStateChangeNote stateChange) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.TicketStateChangeNote,
                TicketStateChangeNote = stateChange
            };

        public static PatientThreadItemTransport ToTransport(this PatientThreadGenericNote genericNote) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.GenericNote,
                GenericNote = genericNote
            };

        /// <summary>
        /// Labels travel under the ConversationLabel content type and property.
        /// </summary>
        public static PatientThreadItemTransport ToTransport(this PatientThreadLabel patientThreadLabel) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.ConversationLabel,
                ConversationLabel = patientThreadLabel
            };

        public static PatientThreadItemTransport ToTransport(this PatientThreadPatientAppointmentRequestNote note) =>
            new PatientThreadItemTransport
            {
                Type = PatientThreadContentType.PatientThreadPatientAppointmentRequestNote,
                PatientThreadPatientAppointmentRequestNote = note
            };

        /// <summary>
        /// Every public ToUpdate overload has the same shape: build the transport with the matching
        /// ToTransport, derive referenced patients from the patient via _AsArray, and forward
        /// everything to the private builder. The overload is chosen by the item's static type, so
        /// a value typed only as PatientThreadItem binds to none of the public overloads.
        /// </summary>
        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadEmail email,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(email, ToTransport(email), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadNhsAppMessage nhsAppMessage,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(nhsAppMessage, ToTransport(nhsAppMessage), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadNote note,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(note, ToTransport(note), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadSMS sms,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(sms, ToTransport(sms), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadEmailLinkNote deliveryReceipt,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(deliveryReceipt, ToTransport(deliveryReceipt), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadSmsLinkNote deliveryReceipt,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(deliveryReceipt, ToTransport(deliveryReceipt), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadNhsAppMessageLinkNote item,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(item, ToTransport(item), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadFloreyResponseNote florey,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) =>
            ToUpdate(
                florey,
                ToTransport(florey),
                patient,
                referencedUsers,
                referencedUserGroups,
                _AsArray(patient),
                summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadGenericNote genericNote,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) =>
            ToUpdate(
                genericNote,
                ToTransport(genericNote),
                patient,
                referencedUsers,
                referencedUserGroups,
                _AsArray(patient),
                summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadLabel patientThreadLabel,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary)=>
            ToUpdate(
                patientThreadLabel,
                ToTransport(patientThreadLabel),
                patient,
                referencedUsers,
                referencedUserGroups,
                _AsArray(patient),
                summary);
        
        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadTriageRequestNote triage,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) =>
            ToUpdate(
                triage,
                ToTransport(triage),
                patient,
                referencedUsers,
                referencedUserGroups,
                _AsArray(patient),
                summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadPatientAppointmentRequestNote appointmentRequest,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) =>
            ToUpdate(
                appointmentRequest,
                ToTransport(appointmentRequest),
                patient,
                referencedUsers,
                referencedUserGroups,
                _AsArray(patient),
                summary);

        public static PatientThreadItemUpdate ToUpdate(
            this PatientThreadTicketStateChangeNote stateChange,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            TicketSummary summary) => ToUpdate(stateChange, ToTransport(stateChange), patient, referencedUsers, referencedUserGroups, _AsArray(patient), summary);

        /// <summary>
        /// Only the organisation id is taken from item itself; everything else comes from transport
        /// and the caller's arguments. The argument order to Create differs from this method's own,
        /// with referenced patients placed before referenced users and groups. The summary is
        /// passed through unchanged.
        /// </summary>
        private static PatientThreadItemUpdate ToUpdate(
            PatientThreadItem item,
            PatientThreadItemTransport transport,
            PatientThreadPatientDetails patient,
            ImmutableArray<PatientThreadUser> referencedUsers,
            ImmutableArray<PatientThreadUserGroup> referencedUserGroups,
            ImmutableArray<PatientThreadPatientDetails> referencedPatients,
            TicketSummary summary)
        {
            return PatientThreadItemUpdate.Create(
                item.OrganisationId.Value,
                transport,
                patient,
                referencedPatients,
                referencedUsers,
                referencedUserGroups,
                ImmutableArray<ProfessionalWorkspace>.Empty,
                summary);
        }

        /// <summary>
        /// Returns a one-element array holding the patient when the patient is non-null and has a
        /// PatientExternalIdentity, otherwise an empty array. For example, a null patient, or one
        /// whose identity is null, gives Empty. The update then names no referenced patients, even
        /// though the patient itself is still passed separately to Create.
        /// </summary>
        private static ImmutableArray<PatientThreadPatientDetails> _AsArray(PatientThreadPatientDetails patient)
        {
            return patient?.PatientExternalIdentity != null ?
                ImmutableArray.Create(patient) :
                ImmutableArray<PatientThreadPatientDetails>.Empty;
        }

        /// <summary>
        /// Combines three sources of user ids: the note's creator, users tagged in the message
        /// segments, and users holding a user state on the message. Nulls are dropped and
        /// duplicates collapse. For example, creator "u1", tags "u1" and "u2", and a state with a
        /// null id give {u1, u2}. Order is not kept.
        /// </summary>
        public static ImmutableHashSet<string> GetReferencedUserIds(this PatientThreadNote note)
        {
            // Starting from a one-element immutable array lets AddRange append both sequences. The
            // creator id may be null here; WhereNotNull removes it later.
            var senders = ImmutableArray.Create(note.Message.CreatedByUserId);
            var tags = note.Message.Segments.Tags.Value.Select(x => x.UserId);
            var visibilities = note.Message.UserStates.Value.Select(x => x.UserId);

            return senders
                .AddRange(tags)
                .AddRange(visibilities)
                .WhereNotNull()
                .ToImmutableHashSet();
        }

        /// <summary>
        /// For plain notes, group ids come only from group tags in the message segments, whereas
        /// the link and Florey notes below read UserGroupStates instead.
        /// </summary>
        public static ImmutableHashSet<string> GetReferencedUserGroupIds(this PatientThreadNote note)
        {
            var visibilities = note.Message.Segments.UserGroupTags.Value.Select(x => x.UserGroupId);
            return visibilities.WhereNotNull().ToImmutableHashSet();
        }

        /// <summary>
        /// Link and Florey notes count only users holding a user state on the message; unlike the
        /// plain note, the creator and tags are not included.
        /// </summary>
        public static ImmutableHashSet<string> GetReferencedUserIds(
            this PatientThreadSmsLinkNote note) => note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserIds(
            this PatientThreadEmailLinkNote note) => note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserIds(
            this PatientThreadFloreyResponseNote note) => note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        /// <summary>
        /// Computes the same set as the link-note overloads, but under the name MatchingUserIds, so
        /// callers wanting these ids for triage and appointment-request notes must use this name.
        /// </summary>
        public static ImmutableHashSet<string> MatchingUserIds(
            this PatientThreadTriageRequestNote note) => note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> MatchingUserIds(
            this PatientThreadPatientAppointmentRequestNote note) => note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserIds(
            this PatientThreadNhsAppMessageLinkNote note) =>
            note.Message.UserStates.Value.Select(x => x.UserId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserGroupIds(
            this PatientThreadSmsLinkNote note) => note.Message.UserGroupStates.Value.Select(x => x.UserGroupId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserGroupIds(
            this PatientThreadEmailLinkNote note) => note.Message.UserGroupStates.Value.Select(x => x.UserGroupId).WhereNotNull().ToImmutableHashSet();

        public static ImmutableHashSet<string> GetReferencedUserGroupIds(
            this PatientThreadFloreyResponseNote note) => note.Message.UserGroupStates.Value.Select(x => x.UserGroupId).WhereNotNull().ToImmutableHashSet();

        /// <summary>
        /// Mutates and returns the same summary instance, so every holder of that reference sees
        /// the change. The item found through the update's content type can move LastUpdated. A
        /// non-null assignee on the update's own summary replaces the current one.
        /// </summary>
        public static TicketSummary UpdateSummaryWith(
            this TicketSummary summary,
            PatientThreadItemUpdate update)
        {
            var patientThreadItem = PatientThreadHelpers.GetPatientThreadItemFromType(update);

            // When no item is found for the update's type, LastUpdated is left as it was.
            if (patientThreadItem != null)
            {
                // A null LastUpdated is treated as DateTimeOffset.MinValue, so the item's
                // CreatedAt becomes the value. For example, with LastUpdated at 10:00 and an item
                // created at 09:00, Max keeps 10:00, so an older item arriving late does not move
                // the time back.
                summary.LastUpdated = patientThreadItem.CreatedAt.Max(summary.LastUpdated ?? DateTimeOffset.MinValue);
            }

            // A null assignee on the update never clears the existing one; only a non-null value
            // overwrites it.
            summary.Assignee = update.TicketSummary.Assignee ?? summary.Assignee;

            return summary;
        }

        /// <summary>
        /// The four Clone methods share one shape: clone through _JsonClone, change one member on
        /// the clone, and return the clone. CloneAsDone only ever sets IsDone to true; nothing here
        /// sets it back to false.
        /// </summary>
        public static TicketSummary CloneAsDone(this TicketSummary s)
        {
            var clone = _JsonClone(s);
            clone.IsDone = true;
            return clone;
        }

        public static TicketSummary CloneAsUrgent(this TicketSummary s)
        {
            var clone = _JsonClone(s);
            clone.IsUrgent = true;
            return clone;
        }

        /// <summary>
        /// Differs from CloneAsUrgent only in the IsUrgent value written.
        /// </summary>
        public static TicketSummary CloneAsNonUrgent(this TicketSummary s)
        {
            var clone = _JsonClone(s);
            clone.IsUrgent = false;
            return clone;
        }

        /// <summary>
        /// The assignee is written as given, so passing null yields a clone with no assignee.
        /// UpdateSummaryWith, by contrast, ignores a null assignee.
        /// </summary>
        public static TicketSummary CloneWithAssignee(this TicketSummary s, PatientThreadAssignee assignee)
        {
            var clone = _JsonClone(s);
            clone.Assignee = assignee;
            return clone;
        }

        /// <summary>
        /// Single route from the clone helpers to JSONHelpers.Clone, so changing how summaries are
        /// copied needs a change only here.
        /// </summary>
        private static T _JsonClone<T>(T dto)
        {
            return JSONHelpers.Clone(dto);
        }
    }
}
