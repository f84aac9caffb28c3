/*
 * Folder view kinds for patient thread inboxes, covering the user's own views, teams, practice
 * inbox, triage and assignment queues, and done, sent and scheduled lists. Most members carry an
 * EnumDescription text, while None, Failed, Done, Sent, Scheduled, Patient and PracticeGroupTeams
 * carry none.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum FolderViewType
    {
        None,
        [EnumDescription("User Open")]
        UserOpen,
        [EnumDescription("User Mentions")]
        UserMentions,
        /// <summary>
        /// The display text here is "User Inbox", not a label built from the member name.
        /// </summary>
        [EnumDescription("User Inbox")]
        UserAggregateInbox,
        [EnumDescription("User Group Inbox")]
        UserGroupInbox,
        [EnumDescription("My Teams")]
        MyTeams,
        [EnumDescription("Other Teams")]
        OtherTeams,
        [EnumDescription("Practice Inbox")]
        PracticeInbox,
        [EnumDescription("Patient Triage")]
        PatientTriage,
        [EnumDescription("Patient Response")]
        PatientSingleResponse,
        Failed,
        [EnumDescription("To Assign")]
        ToAssign,
        [EnumDescription("Admin Query")]
        ToAssignTriageAdmin,
        [EnumDescription("Medical Request")]
        ToAssignTriageMedical,
        [EnumDescription("Appointment Request")]
        PatientAppointmentRequest,
        /// <summary>
        /// Done, Sent and Scheduled carry no description. UserDone, UserSent and UserScheduled
        /// carry the plain texts "Done", "Sent" and "Scheduled", so the two variants cannot be told
        /// apart by description alone.
        /// </summary>
        Done,
        [EnumDescription("Done")]
        UserDone,
        Sent,
        [EnumDescription("Sent")]
        UserSent,
        Scheduled,
        [EnumDescription("Scheduled")]
        UserScheduled,
        Patient,
        PracticeGroupTeams,
        /// <summary>
        /// Values are implicit and counted from None as 0, so this member is 23. Inserting a member
        /// earlier shifts every later number.
        /// </summary>
        [EnumDescription("Self Referral")]
        ToAssignTriageSelfReferral
    }
}
