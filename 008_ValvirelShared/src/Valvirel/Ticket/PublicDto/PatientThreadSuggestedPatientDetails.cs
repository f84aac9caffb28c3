/*
 * Patient details proposed for a thread: names, gender, date of birth, external identity and
 * postcode, each of which may be unset.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadSuggestedPatientDetails
    {
        public ImmutableArray<PatientName>? Names { get; set; }
        public string Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
        public string PostCode { get; set; }
    }
}
