/*
 * Enumerates two send modes, with Sms as the zero default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum MessageTemplateSendType
    {
        Sms,
        Batch,
    }
}
