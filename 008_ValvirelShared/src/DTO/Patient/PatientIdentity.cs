using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.Patient;

/// <summary>
/// Use this to uniquely identify a patient. The patient could be onboarded or not
/// </summary>
public class PatientIdentity
{
    /// <summary>
    /// The nullable ints let Required reject a missing id instead of accepting zero.
    /// </summary>
    [Required]
    public int? WorkspaceId { get; set; }
    
    [Required]
    public int? InternalId { get; set; }

    public PatientExternalIdentityDto ExternalIds { get; set; }

    /// <summary>
    /// Omitted from the output when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? AnonymousPatientId { get; set; }
}
