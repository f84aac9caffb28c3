/*
 * Requests an enrolment preview for an organisation and condition; the nullable required fields
 * let validation catch omissions.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.PatientMessaging.PublicDto;

public class PreviewFloreyEnrolmentRequest
{
    [Required]
    public int? OrganisationId { get; set; }

    [Required]
    public Guid? ConditionId { get; set; }
}
