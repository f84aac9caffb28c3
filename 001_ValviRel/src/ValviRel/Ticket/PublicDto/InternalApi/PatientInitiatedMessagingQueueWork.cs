/*
 * Queue message naming a communication work item.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto.InternalApi;

public record PatientInitiatedMessagingQueueWork(
    int CommunicationWorkId,
    PatientInitiatedMessagingQueueWork.CallbackOptions? AppointmentChangeNoteGeneratedCallback = null
)
{
     /// <summary>
     /// Holds an optional callback queue and caller id. It defaults to null when no callback is
     /// wanted.
     /// </summary>
     public record CallbackOptions(string CallbackQueue, string CallerId);
}
