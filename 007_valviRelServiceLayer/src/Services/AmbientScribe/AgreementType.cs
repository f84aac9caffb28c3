/*
 * Lists the two data protection agreement kinds known to the ambient scribe services.
 */
namespace valviRel.ServiceLayer.Services.AmbientScribe
{
    public enum AgreementType
    {
        TandemDataProtectionAgreement,
        EssentialNavigatorDataProtectionAgreement
    }
}
