/*
 * Asks for an appointment book scrape for one organisation; the required keyword forces
 * initializers to set both ids.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;


namespace valviRel.Appointment.PublicDto {
    public class AppointmentBookScrapeRequest {
        public required int OrganisationId { get; set; }
        public required Guid RequestId { get; set; }
    }
}
