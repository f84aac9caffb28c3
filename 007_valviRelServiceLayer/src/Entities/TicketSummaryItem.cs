/*
 * Holds what a folder list needs to show one ticket row: its identity, patient, ticket, unread
 * count, the thread item and time to display, and whether a draft exists. All values are fixed at
 * construction.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class TicketSummaryItem
    {
        public TicketSummaryItem(
            PatientTicketIdentity identity,
            PatientThreadPatient patient,
            PatientThreadTicket ticket,
            int? unreadCount,
            PatientThreadItem displayItem,
            DateTimeOffset displayTime,
            bool hasDraft
        )
        {
            Identity = identity;
            Patient = patient;
            Ticket = ticket;
            UnreadCount = unreadCount;
            DisplayItem = displayItem;
            DisplayTime = displayTime;
            HasDraft = hasDraft;
        }
        
        public PatientTicketIdentity Identity
        { get; }
        
        public PatientThreadPatient Patient
        { get; }
        
        public PatientThreadTicket Ticket
        { get; }
        
        /// <summary>
        /// Nullable, so a missing count is kept distinct from zero.
        /// </summary>
        public int? UnreadCount
        { get; }
        
        public PatientThreadItem DisplayItem
        { get; }
        
        public DateTimeOffset DisplayTime
        { get; }
        
        public bool HasDraft
        { get; }

    }
}
