/*
 * Content categories for communication consent, with All as the default.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum ConsentCommunicationContentType
    {
        All,
        TestResults,
        Clinical,
        NonClinical
    }
}
