/*
 * Summary of a ticket: identity, assignee, done and urgent flags, last update time and latest
 * token.
 */
using System;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;

namespace valviRel.ServiceLayer.Entities
{
    public interface ITicketSummary
    {
        TicketIdentity Identity { get; }
        TicketAssignee Assignee { get; }
        /// <summary>
        /// The flags and LastUpdated are nullable, so an implementer can leave them unknown rather
        /// than false or unset.
        /// </summary>
        bool? IsTicketDone { get; }
        bool? IsTicketUrgent { get; }
        DateTimeOffset? LastUpdated { get; }
        string LatestToken { get; }
    }
}
