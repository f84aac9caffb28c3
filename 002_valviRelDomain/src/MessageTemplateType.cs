/*
 * Kinds of message template: Florey, single message or multi-message, or None.
 */
namespace valviRel.Domain
{
    public enum MessageTemplateType
    {None, Florey, SingleMessage, MultiMessage}
}
