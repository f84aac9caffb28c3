/*
 * Asks whether an SMS to a mobile number is likely to fail, adding a required organisation id and
 * number to the patient's external identity.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

public class SmsSuccessPredictionRequest : PatientExternalIdentityDto
{
    [Required]
    public int? OrganisationId { get; set; }
    
    [Required]
    public string MobileNumber { get; set; }
}
