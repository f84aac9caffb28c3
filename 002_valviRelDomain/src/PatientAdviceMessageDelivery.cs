/*
 * Channels for delivering patient advice messages: SMS or email.
 */
namespace valviRel.Domain
{
    public enum PatientAdviceMessageDelivery
    {
        Sms, Email
    }
}
