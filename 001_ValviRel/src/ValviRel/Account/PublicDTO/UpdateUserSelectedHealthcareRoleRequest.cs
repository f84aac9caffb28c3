/*
 * Checks a request to set the user's chosen healthcare role. The role must be present, and
 * choosing Other also needs details that are not blank. MaxLength caps the details at 250
 * characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Account.PublicDto;

public record UpdateUserSelectedHealthcareRoleRequest(
    [property: Required] UserSelectedHealthcareRole? UserSelectedHealthcareRole,
    [property: MaxLength(250)] string? UserSelectedHealthcareRoleOtherDetails) : IValidatableObject
{
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (!UserSelectedHealthcareRole.HasValue)
        {
            yield return new ValidationResult("UserSelectedHealthcareRole is required.");
        }

        // A null role never equals Other, so a missing role yields only the required error.
        // Whitespace-only details count as missing.
        if (UserSelectedHealthcareRole == Valvirel.Account.PublicDto.UserSelectedHealthcareRole.Other &&
            string.IsNullOrWhiteSpace(UserSelectedHealthcareRoleOtherDetails))
        {
            // The error names the details member, so validators attach it to that field rather
            // than to the whole object.
            yield return new ValidationResult(
                $"Details are required when '{nameof(Valvirel.Account.PublicDto.UserSelectedHealthcareRole.Other)}' is selected",
                new[] {nameof(UserSelectedHealthcareRoleOtherDetails)});
        }
    }
}
