/*
 * Holds the state of a patient-thread folder list and a value-equal summary for each folder.
 * PatientThreadFoldersState groups the current user, a provider message, the folder summaries, the
 * current patient, an initial tick flag and the selected-folder data. PatientThreadFolderSummary
 * compares by folder, load state and both counts. Two separately built summaries with equal values
 * therefore match under Equals and ==, and they act as the same hash key.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

#pragma warning disable 809

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadFoldersState
    {
        public PatientThreadFoldersState(
            PatientThreadUser currentUser,
            string systemProviderMessage,
            ImmutableArray<PatientThreadFolderSummary> items,
            bool initialCurrentPatientStateTicked,
            PatientThreadPatient currentPatient,
            PatientThreadSelectedFolderList selectFolderData)
        {
            CurrentUser = currentUser;
            SystemProviderMessage = systemProviderMessage;
            Items = items;
            InitialCurrentPatientStateTicked = initialCurrentPatientStateTicked;
            CurrentPatient = currentPatient;
            SelectFolderData = selectFolderData;
        }

        public PatientThreadUser CurrentUser { get; }
        public string SystemProviderMessage { get; }
        public ImmutableArray<PatientThreadFolderSummary> Items { get; }
        public bool InitialCurrentPatientStateTicked { get; }
        public PatientThreadPatient CurrentPatient { get; }
        public PatientThreadSelectedFolderList SelectFolderData { get; }
    }

    /// <summary>
    /// The debugger shows the folder's own debug text and the load state, joined by a colon.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebugDisplay}")]
    public class PatientThreadFolderSummary : IEquatable<PatientThreadFolderSummary>
    {
        public string DebugDisplay => $"{Folder.DebugDisplay}:{LoadedState}";

        /// <summary>
        /// Folder is compared through EqualsSafe; the load state and both counts are compared by
        /// value.
        /// </summary>
        public bool Equals(PatientThreadFolderSummary other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Folder.EqualsSafe(other.Folder) && LoadedState == other.LoadedState && TicketCount == other.TicketCount && TicketsWithAnyUnreadCount == other.TicketsWithAnyUnreadCount;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so through this overload an instance of a
            // derived type never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((PatientThreadFolderSummary) obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four members Equals uses, multiplying by 397 between steps, so
            // equal summaries hash alike. A null Folder contributes 0.
            return ((((Folder != null ? Folder.GetHashCodeSafe() : 0) * 397 ^ LoadedState.GetHashCode()) * 397 ^ TicketCount) * 397) ^ TicketsWithAnyUnreadCount;
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false when just one side is null;
        /// otherwise it calls the override above.
        /// </summary>
        public static bool operator ==(PatientThreadFolderSummary left, PatientThreadFolderSummary right) => Equals(left, right);
        public static bool operator !=(PatientThreadFolderSummary left, PatientThreadFolderSummary right) => !Equals(left, right);
        
        /// <summary>
        /// A summary in the NeverLoaded state with zero tickets and zero unread.
        /// </summary>
        public static PatientThreadFolderSummary Empty(PatientThreadFolder folder) => new PatientThreadFolderSummary(folder, PatientThreadFolderLoadState.NeverLoaded, 0, 0);

        public PatientThreadFolderSummary(
            PatientThreadFolder folder,
            PatientThreadFolderLoadState loadedState,
            int ticketCount,
            int ticketsWithAnyUnreadCount)
        {
            Folder = folder;
            LoadedState = loadedState;
            TicketCount = ticketCount;
            TicketsWithAnyUnreadCount = ticketsWithAnyUnreadCount;
        }
        
        public PatientThreadFolder Folder { get; }
        public PatientThreadFolderLoadState LoadedState { get; }
        public int TicketCount { get; }
        public int TicketsWithAnyUnreadCount { get; }
    }
}
