/*
 * Contact channel for composed message content sent outbound: SMS or email.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum ComposeMessageContentContactMethod
    {
        Sms,
        Email
    }
}
