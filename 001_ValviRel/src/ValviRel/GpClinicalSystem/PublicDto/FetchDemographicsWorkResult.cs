/*
 * Returns fetched demographics for one request, matched back to it by ValviRelOrgId and RequestId.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public class FetchDemographicsWorkResult
    {
        /// <summary>
        /// Required on a nullable int makes validation reject a missing value rather than accept a
        /// default zero.
        /// </summary>
        [Required]
        public int? ValviRelOrgId { get; set; }

        // Request guid
        [Required]
        public string RequestId { get; set; }

        public PatientExternalIdentityDto PatientIdentity { get; set; }
        public string MobileNumber { get; set; }
        public ImmutableArray<PatientName>? Names { get; set; }
        public string Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public bool? HasSmsConsent { get; set; }
    }
}
