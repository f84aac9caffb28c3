/*
 * Send state of patient advice, where None (0) is the default and is distinct from NeverSent.
 */
namespace valviRel.Domain
{
    public enum SentAdviceStatus
    {
        None,
        NeverSent,
        Sent,
        ErrorSending,
    }
}
