/*
 * Requests a patient upsert in a workspace. The workspace id is nullable so Required rejects a
 * missing value; name, birth date and gender are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO.Patient;

public class PatientUpsertRequest
{
    [Required]
    public int? WorkspaceId { get; set; }
    
    [Required]
    public PatientExternalIdentityDto PatientIdentity { get; set; }

    public PatientName PatientName { get; set; }

    public DateTimeOffset? DateOfBirth { get; set; }

    public string Gender { get; set; }
}
