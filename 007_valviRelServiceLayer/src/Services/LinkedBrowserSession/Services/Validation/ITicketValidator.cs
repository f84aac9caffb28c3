/*
 * Fetches a ticket for an org and patient id and validates it. It returns the ticket with its
 * resolved PatientKey on success, or an outbound ErrorType on failure.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Ticket.PublicDto;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Validation
{
    public interface ITicketValidator
    {
        Task<WrappedResult<(PatientThreadTicket ticket, PatientKey patientKey),
            ErrorType>> FetchAndValidateTicketData(int orgId, TicketIdentity ticketIdentity, string patientId);
    }
}
