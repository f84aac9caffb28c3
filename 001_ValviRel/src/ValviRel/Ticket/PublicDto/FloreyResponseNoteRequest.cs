/*
 * Extends GetTicketRequest with a required FloreyNoteResponseId, so validation also needs that id.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class FloreyResponseNoteRequest : GetTicketRequest
    {
        [Required]
        public string FloreyNoteResponseId { get; set; }
    }
}
