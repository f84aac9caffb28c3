/*
 * Enumerates content entity kinds with explicit values, with None as zero.
 */
namespace Valvirel.Desktop.PublicDto
{
    using Valvirel.Library.Extensions;

    public enum ContentEntityType
    {
        None = 0,
        User = 1,
        Role = 2,
        /// <summary>
        /// Only this member carries an EnumDescription, which gives it the spaced label "Slot
        /// Type".
        /// </summary>
        [EnumDescription("Slot Type")]
        SlotType = 3,
        Other = 4,
        Appointment = 5
    }
}
