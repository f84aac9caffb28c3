/*
 * Two send channels; Sms is 0, so an unset value means Sms.
 */
namespace valviRel.Shared.DTO;

public enum MessageTemplateSendType
{
    Sms,
    Batch
}
