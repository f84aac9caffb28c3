/*
 * Records whether the user has modified a message.
 */
namespace valviRel.Domain
{
    public enum MessageEditState
    {
        UnmodifiedByUser,
        ModifiedByUser
    }
}
