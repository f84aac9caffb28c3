/*
 * Immutable list of patient conversations. Empty builds a new instance on each access and wraps
 * ImmutableArray.Empty, so Items can be used at once rather than being a default array.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientConversationList
    {
        public static PatientConversationList Empty =>
            new PatientConversationList(ImmutableArray<PatientConversation>.Empty);

        public PatientConversationList(
            ImmutableArray<PatientConversation> items)
        {
            Items = items;
        }

        [Required]
        public ImmutableArray<PatientConversation> Items { get; }
    }
}
