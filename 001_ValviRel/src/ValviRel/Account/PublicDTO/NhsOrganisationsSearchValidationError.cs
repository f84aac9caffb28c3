/*
 * Enumerates search validation errors; each EnumMember value matches its member name for contract
 * serializers.
 */
namespace Valvirel.Account.PublicDto
{
    using System.Runtime.Serialization;

    public enum NhsOrganisationsSearchValidationError
    {
        [EnumMember(Value = "InvalidSearchTerm")]
        InvalidSearchTerm,
        [EnumMember(Value = "InvalidPage")]
        InvalidPage,
    }
}
