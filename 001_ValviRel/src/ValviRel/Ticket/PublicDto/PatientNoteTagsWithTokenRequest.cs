/*
 * Token-based form of the note-tags request: organisation and patient token are required, while
 * the list of item ids stays optional.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientNoteTagsWithTokenRequest
    {
        [Required]
        public int? OrganisationId { get; set; }
        [Required]
        public string PatientToken { get; set; }
        public ImmutableArray<string>? PatientThreadItemIds { get; set; }
    }
}
