/*
 * Combines a ticket's summary, its patient and its thread items, with a nullable IsFullyLoaded
 * flag.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketDetails
    {
        public TicketSummary TicketSummary { get; set; }
        public PatientThreadPatientDetails Patient { get; set; }
        public bool? IsFullyLoaded { get; set; }
        public ImmutableArray<PatientThreadItemTransport>? Items { get; set; }
    }
}
