/*
 * Selects whether a slot is named by its slot type or by its clinic code.
 */
namespace Valvirel.Ticket.PublicDto.InternalApi
{
    public enum SlotTypeAlias
    {
        SlotType,
        ClinicCode,
    }
}
