/*
 * Extends the patient id pair with names, gender, birth date and the time demographics were last
 * refreshed, all optional.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    public class PatientThreadPatientDetails: PatientThreadPatientId
    {
        public ImmutableArray<PatientName>? Names { get; set; }

        public string Gender { get; set; }

        public DateTimeOffset? DateOfBirth { get; set; }

        public DateTimeOffset? DemographicsLastRefreshed { get; set; }
    }
}
