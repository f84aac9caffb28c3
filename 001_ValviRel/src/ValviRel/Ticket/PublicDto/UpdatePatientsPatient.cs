/*
 * One patient's update: external identity, optional names, gender as free text and date of birth,
 * each possibly null.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class UpdatePatientsPatient {
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
        public ImmutableArray<PatientName>? Names { get; set; }
        public string Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
    }
}
