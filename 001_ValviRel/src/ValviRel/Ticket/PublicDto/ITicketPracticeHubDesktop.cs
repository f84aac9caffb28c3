/*
 * Declares three asynchronous notifications a desktop client receives: a patient thread item
 * changed, a note being typed, or a thread becoming active.
 */
using System.Threading.Tasks;

namespace Valvirel.Ticket.PublicDto
{
    public interface ITicketPracticeHubDesktop
    {
        Task OnPatientThreadItemChanged(PatientThreadItemUpdate threadItem);

        Task OnPatientThreadNoteTyping(NoteTypingReceive typing);

        Task OnThreadActive(ThreadActiveReceive active);
    }
}
