/*
 * Adds a mobile number, several possible names, a birth date and a gender to the patient's
 * external identity through inheritance.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    public class PatientDemographicDetails : PatientExternalIdentityDto
    {
        public string DemographicMobileNumber { get; set; }
        
        public ImmutableArray<PatientName>? Names { get; set; }
        
        public DateTimeOffset? DateOfBirth { get; set; }
        
        public string Gender { get; set; }
    }
}
