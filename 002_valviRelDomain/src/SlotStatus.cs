/*
 * Status of an appointment slot, where None is 0 and the default. The values follow declaration
 * order, so inserting a member shifts the numbers of all later members.
 */
namespace valviRel.Domain
{
    public enum SlotStatus
    {
        None, DNA, SlotAvailable, Booked, Arrived, SentIn, Left, TelephoneStart, TelephoneComplete, Embargoed, Blocked, Visited, VideoStartCall, VideoComplete, VisitedNotIn, VideoNoAnswer, CannotBeSeen, WrittenComplete, WrittenNotComplete, Unknown
    }
}
