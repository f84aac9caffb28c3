/*
 * Describes a kind of appointment slot by id, display text and description. IsBookable marks
 * whether slots of this kind can be booked.
 */
namespace valviRel.Domain
{
    public class SlotType
    {
        public SlotType(string id, string display, string description, bool isBookable)
        {
            Id = id;
            Display = display;
            Description = description;
            IsBookable = isBookable;
        }

        public string Id { get; }
        public string Display { get; }
        public string Description { get; }
        public bool IsBookable { get; }
    }
}
