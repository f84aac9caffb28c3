/*
 * Reports whether a write-to-record request succeeded; all three members are required, so
 * validation rejects any left null.
 */
using System.ComponentModel.DataAnnotations;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public class WriteToRecordWorkResult
    {
        [Required]
        public int? ValviRelOrgId { get; set; }

        // Request guid
        [Required]
        public string RequestId { get; set; }

        [Required]
        public bool? Succeeded { get; set; }
    }
}
