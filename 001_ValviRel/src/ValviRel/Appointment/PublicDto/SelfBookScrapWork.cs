/*
 * Scrape work order for one organisation. It holds a request id, a From–To window, a Now time and
 * optional slot types, all nullable and unvalidated.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;


namespace valviRel.Appointment.PublicDto {
    public class SelfBookScrapWork  {
        public int? OrganisationId { get; set; }
        public string RequestId { get; set; }
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
        public DateTimeOffset? Now { get; set; }
        public ImmutableArray<string>? SlotTypes { get; set;} 
    }
}
