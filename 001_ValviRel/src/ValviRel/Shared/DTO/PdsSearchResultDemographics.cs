/*
 * Read-only search result: the constructor sets every property once and all are get-only. Names,
 * date of birth and the deceased flag are nullable, so any of them can be absent whatever
 * DidMatchPatient says.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO
{
    public class PdsSearchResultDemographics
    {
        public PdsSearchResultDemographics(bool didMatchPatient, 
            string nhsNumber, 
            ImmutableArray<PatientName>? names, 
            string gender, 
            DateTimeOffset? dateOfBirth,
            string mobileNumber,
            bool? isPatientDeceased)
        {
            DidMatchPatient = didMatchPatient;
            NhsNumber = nhsNumber;
            Names = names;
            Gender = gender;
            DateOfBirth = dateOfBirth;
            MobileNumber = mobileNumber;
            IsPatientDeceased = isPatientDeceased;
        }

        public bool DidMatchPatient { get; }
        public string NhsNumber { get; }
        /// <summary>
        /// A nullable ImmutableArray, so null and an empty array are different states; check
        /// HasValue first.
        /// </summary>
        public ImmutableArray<PatientName>? Names { get; }
        public string Gender { get; }
        public DateTimeOffset? DateOfBirth { get; }
        public string MobileNumber { get; }
        public bool? IsPatientDeceased { get; }
    }
}
