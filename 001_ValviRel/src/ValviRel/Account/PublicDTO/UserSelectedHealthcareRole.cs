/*
 * Enumerates nine healthcare roles a user can pick, with explicit values from zero to eight. The
 * JSON converter writes the member name, such as "FoundationDoctor", while the Display
 * descriptions hold the spaced labels, such as "Foundation doctor".
 */
namespace Valvirel.Account.PublicDto
{
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum UserSelectedHealthcareRole : int
    {
        [Display(Description = "Administrator")]
        Administrator = 0,
        [Display(Description = "Foundation doctor")]
        FoundationDoctor = 1,
        [Display(Description = "Resident doctor")]
        ResidentDoctor = 2,
        [Display(Description = "Consultant")]
        Consultant = 3,
        [Display(Description = "GP")]
        GP = 4,
        [Display(Description = "Nurse")]
        Nurse = 5,
        [Display(Description = "Pharmacist")]
        Pharmacist = 6,
        [Display(Description = "Allied health professional")]
        AlliedHealthProfessional = 7,
        [Display(Description = "Other")]
        Other = 8,
    }
}
