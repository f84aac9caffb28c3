/*
 * Carries one item pushed into a ticket, together with the ticket-level fields that came with it:
 * assignee, done and urgent flags, last-updated time and latest token. The SMS, email and NHS App
 * message factories set only the identity and the item and leave every ticket-level field null.
 * Those pushes therefore carry no ticket-level state. Instances are immutable, and WithUpdatedItem
 * copies all fields except the item.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadTicketItem : ITicketSummary
    {
        public static PatientThreadTicketItem CreateSms(
            TicketIdentity ticketIdentity,
            PatientThreadSMS sms
        ) => new PatientThreadTicketItem(
            identity: ticketIdentity,
            assignee: null,
            isTicketDone: null,
            isTicketUrgent: null,
            lastUpdated: null,
            latestToken: null,
            item: sms
        );

        public static PatientThreadTicketItem CreatePatientEmail(TicketIdentity ticketIdentity, PatientThreadEmail email) =>
            new PatientThreadTicketItem(
                identity: ticketIdentity,
                assignee: null,
                isTicketDone: null,
                isTicketUrgent: null,
                lastUpdated: null,
                latestToken: null,
                item: email
            );

        public static PatientThreadTicketItem CreateNhsAppMessage(TicketIdentity ticketIdentity, PatientThreadNhsAppMessage nhsAppMsg) => new PatientThreadTicketItem(
            identity: ticketIdentity,
            assignee: null,
            isTicketDone: null,
            isTicketUrgent: null,
            lastUpdated: null,
            latestToken: null,
            item: nhsAppMsg
        );

        public PatientThreadTicketItem(
            TicketIdentity identity,
            TicketAssignee assignee,
            bool? isTicketDone,
            bool? isTicketUrgent,
            DateTimeOffset? lastUpdated,
            string latestToken,
            PatientThreadItem item
        )
        {
            Identity = identity;
            Assignee = assignee;
            IsTicketDone = isTicketDone;
            IsTicketUrgent = isTicketUrgent;
            LastUpdated = lastUpdated;
            LatestToken = latestToken;
            Item = item;
        }

        public TicketIdentity Identity { get; }
        public TicketAssignee Assignee { get; }
        /// <summary>
        /// Nullable, so a push without ticket state can be told apart from one that reports false.
        /// </summary>
        public bool? IsTicketDone { get; }
        public bool? IsTicketUrgent { get; }
        public DateTimeOffset? LastUpdated { get; }
        public string LatestToken { get; }
        public PatientThreadItem Item { get; }

        /// <summary>
        /// Returns this when given the very same item object, so callers can detect no change by
        /// reference. An equal but distinct item still yields a new instance.
        /// </summary>
        public PatientThreadTicketItem WithUpdatedItem(PatientThreadItem item)
        {
            if (ReferenceEquals(item, Item))
            {
                return this;
            }

            return new PatientThreadTicketItem(
                identity: Identity,
                assignee: Assignee,
                isTicketDone: IsTicketDone,
                isTicketUrgent: IsTicketUrgent,
                lastUpdated: LastUpdated,
                latestToken: LatestToken,
                item: item
            );
        }
    }
}
