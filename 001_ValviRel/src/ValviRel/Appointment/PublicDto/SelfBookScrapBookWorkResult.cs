/*
 * Result of scrape work for one organisation, matched back to its work by RequestId.
 * OrganisationId, RequestId and Success are Required. The two value types among them are nullable,
 * so a missing value fails validation instead of defaulting to zero or false.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace valviRel.Appointment.PublicDto {
    public class SelfBookScrapBookWorkResult {
        [Required]
        public int? OrganisationId { get; set; }

        [Required]
        public string RequestId { get; set; }
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }

        [Required]
        public bool? Success { get; set; }
        public ImmutableArray<BookableAppointment>? Appointments { get; set; }
        public PrincipalSystemType? SourceSystemType { get; set; }
        public ImmutableArray<int>? FailedSessionIds { get; set; }
    }
}
