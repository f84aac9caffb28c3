/*
 * A ticket summary with its patient, its thread items and a flag telling whether all items were
 * loaded.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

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
