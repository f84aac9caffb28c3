/*
 * Asks whether a patient, identified by the inherited external identity fields, can be enrolled
 * for a condition. The required fields are nullable so that validation can reject an omitted value
 * rather than quietly accept zero.
 */
using valviRel.Shared.DTO;

using System.ComponentModel.DataAnnotations;

namespace Valvirel.PatientMessaging.PublicDto;

public class FloreyEnrolmentCanBeEnrolledRequest : PatientExternalIdentityDto
{
    [Required]
    public int? ValviRelOrgId { get; set; }

    [Required]
    public Guid? ConditionId { get; set; }
}
