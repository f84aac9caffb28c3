/*
 * Enumerates eleven registration failure reasons with explicit numbers from zero to ten, covering
 * password rules, mismatched fields, email restrictions and a no-feedback case. A new member needs
 * a fresh number so existing values keep their meaning.
 */
namespace Valvirel.Account.PublicDto
{
    public enum RegisterFailureType
    {
        IdentityPasswordTooShort = 0,
        IdentityPasswordRequiresUniqueChars = 1,
        IdentityPasswordRequiresNonAlphanumeric = 2,
        IdentityPasswordRequiresDigit = 3,
        IdentityPasswordRequiresLower = 4,
        IdentityPasswordRequiresUpper = 5,
        PasswordDoesNotMatch = 6,
        EmailDoesNotMatch = 7,
        EmailNotAllowed = 8,
        NoFeedback = 9,
        EmailWithOrganisationIntegration = 10,
    }
}
