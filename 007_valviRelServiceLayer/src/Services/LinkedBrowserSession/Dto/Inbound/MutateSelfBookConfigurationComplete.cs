/*
 * Inbound payload that reports whether self-booking configuration passed validation.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class MutateSelfBookConfigurationComplete
    {
        public bool ValidationSuccess { get; set; }
    }
}
