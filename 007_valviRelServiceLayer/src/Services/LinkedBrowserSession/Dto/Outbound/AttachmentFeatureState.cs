/*
 * Outbound attachment support states; the first member, Supported, is the default.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum AttachmentFeatureState
    {
        Supported,
        SupportedWithNhsNumber,
        NotSupported,
        Unknown
    }
}
