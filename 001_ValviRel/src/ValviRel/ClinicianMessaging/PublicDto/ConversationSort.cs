/*
 * Pairs the field a conversation list is sorted by with the sort direction, both set by the
 * constructor.
 */
namespace Valvirel.ClinicianMessaging.PublicDto;

public class ConversationSort
{
    public ConversationSort(ConversationSortField field, ConversationSortDirection direction)
    {
        Field = field;
        Direction = direction;
    }

    public ConversationSortField Field { get; init; }
    public ConversationSortDirection Direction { get; init; }
}
