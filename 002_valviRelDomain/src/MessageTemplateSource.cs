/*
 * Where a message template comes from: user, organisation or ValviRel, or None.
 */
namespace valviRel.Domain
{
    public enum MessageTemplateSource
    {
        None, User, Organisation, ValviRel
    }
}
