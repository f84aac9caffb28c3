/*
 * Identifies a conversation item by its source type and a string id.
 */
namespace Valvirel.Ticket.PublicDto.Patient {
    public class PatientConversationSourceItem {
        public PatientConversationSourceType Type { get; set; }
        public string Id { get; set; }
    }
}
