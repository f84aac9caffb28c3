/*
 * Immutable workspace name and id, set once in the constructor and marked Required for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientTicketWorkspaceDetails
    {
        public PatientTicketWorkspaceDetails(string name, int id)
        {
            Name = name;
            Id = id;
        }

        [Required]
        public string Name { get; }
        [Required]
        public int Id { get; }
    }
}
