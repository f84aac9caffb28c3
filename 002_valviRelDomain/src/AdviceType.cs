/*
 * Names the advice kinds, each pinned to an explicit number starting at None = 0.
 */
namespace valviRel.Domain
{
    public enum AdviceType
    {
        None = 0,
        AdviceMessage = 1,
        FloreyEnrolment = 2,
        VideoConsult = 3,
        BookingLink = 4,
    }
}
