/*
 * Identifies a note being typed through an optional organisation id, the patient and the ticket
 * identity.
 */
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;

namespace Valvirel.Desktop.PublicDto
{
	public class NoteTypingSend
	{
		public int? OrganisationId { get; set; }
		public PatientThreadPatientId Patient { get; set; }
		public TicketIdentity TicketIdentity { get; set; }
	}
}
