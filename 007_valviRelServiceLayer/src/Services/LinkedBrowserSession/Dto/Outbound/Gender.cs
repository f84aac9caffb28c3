/*
 * Outbound gender values, with Unknown first and therefore the default.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
