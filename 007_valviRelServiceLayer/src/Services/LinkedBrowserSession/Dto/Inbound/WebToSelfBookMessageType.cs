/*
 * Inbound self-book messages from the web page, with UnknownRequestType as the default and one
 * subscription after three mutations.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public enum WebToSelfBookMessageType
    {
        // Mutate

        UnknownRequestType,
        MutateSelfBookConfiguration,
        MutateSelfBookConfigurationComplete,
        MutateSupportLinkClick,

        // Subscribe

        
        SubscribeResetSelfBookConfiguration
    }
}
