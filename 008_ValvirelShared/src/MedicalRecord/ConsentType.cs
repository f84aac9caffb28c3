/*
 * Consent channels; SMS and Email carry EnumDescription text, and None carries none.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    public enum ConsentType
    {
        None,
        [EnumDescription("SMS")] SMS,
        [EnumDescription("Email")] Email
    }
}
