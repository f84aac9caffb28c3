using System;
using System.Collections.Immutable;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A pushed note that is unread for the current user, with the folders it shows unread in.
    /// </summary>
    public class PatientThreadNotification
    {
        public PatientThreadNotification(
            PatientThreadUser currentUser,
            DateTime time,
            PatientIdentity patientIdentity,
            TicketIdentity identity,
            IPatientThreadActionableNote note,
            ImmutableArray<PatientThreadFolder> unreadFolderContexts)
        {
            CurrentUser = currentUser;
            Time = time;
            PatientIdentity = patientIdentity;
            Identity = identity;
            Note = note;
            UnreadFolderContexts = unreadFolderContexts.IsDefault ? ImmutableArray<PatientThreadFolder>.Empty : unreadFolderContexts;
        }

        public PatientThreadUser CurrentUser { get; }
        public DateTime Time { get; }
        public PatientIdentity PatientIdentity { get; }
        public TicketIdentity Identity { get; }
        public IPatientThreadActionableNote Note { get; }
        public ImmutableArray<PatientThreadFolder> UnreadFolderContexts { get; }
        public string UniqueId => Note.UniqueId;

        /// <summary>
        /// Same conversation, and the same patient where both sides know one.
        /// </summary>
        public bool MatchesIdentity(PatientTicketIdentity identity)
            => identity != null
               && Equals(Identity, identity.TicketIdentity)
               && (PatientIdentity == null || identity.PatientKey?.PatientIdentity == null || identity.PatientKey.IdentifiesSamePatient(PatientIdentity));
    }
}
