/*
 * Loads a patient thread ticket for an organisation through the API client and checks it against
 * the given patient id. It returns the ticket paired with a PatientKey, or an ErrorType failure.
 * Checks run in order and stop at the first failure: the fetch must succeed with non-null Items,
 * the summary's patient id must equal the given id, and the ticket must yield a patient identity
 * for that id.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.PatientThreadService;
using Serilog;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Validation
{
    public class TicketValidator : ITicketValidator
    {
        private readonly IApiClient _apiClient;

        public TicketValidator(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<WrappedResult<(PatientThreadTicket ticket, PatientKey patientKey), ErrorType>>
            FetchAndValidateTicketData(int orgId,
                TicketIdentity ticketIdentity, string patientId)
        {
            var ticketResult = await ApiClientResponseHandler.GetPatientThreadTicketWithResponse(_apiClient,
                    new GetTicketRequest
                    {
                        OrganisationId = orgId,
                        TicketIdentity = ticketIdentity
                    }
                );

            var ticket = ticketResult.Result;
            // Because || short-circuits, ticket.Items is read only after a successful fetch. A
            // missing Items list counts as a failed request.
            if (!ticketResult.Success || ticket.Items == null)
            {
                Log.Warning("TicketValidator: Could not load ticket {@ticketIdentity}: {errorMessage}", ticketIdentity,
                    ticketResult.Error);
                return WrappedResult.Fail<(PatientThreadTicket ticket, PatientKey patientKey), ErrorType>(
                    ErrorType.RequestFailed);
            }

            // Ordinal string comparison. This is the only failure that carries a message, and it
            // is returned as InvalidInput rather than RequestFailed.
            if (ticket.TicketSummary.PatientId != patientId)
            {
                Log.Warning("TicketValidator: Ticket not matched to patient {@ticketIdentity} {patientValvirelId}",
                    ticketIdentity, patientId);
                return WrappedResult.Fail<(PatientThreadTicket ticket, PatientKey patientKey), ErrorType>(
                    ErrorType.InvalidInput, "Conversation not matched to patient");
            }

            var patientIdentity = ticket.GetPatientIdentity(patientId);

            if (patientIdentity == null)
            {
                Log.Warning("TicketValidator: Failed to map patientIdentity {patientId} for ticket {@ticketIdentity}",
                    patientId, ticketIdentity);
                return WrappedResult.Fail<(PatientThreadTicket ticket, PatientKey patientKey), ErrorType>(
                    ErrorType.RequestFailed);
            }

            // The key combines the identity resolved from the ticket with the caller's patient id.
            var patientKey = PatientKey.Create(patientIdentity, patientId);
            return WrappedResult.Create<(PatientThreadTicket ticket, PatientKey patientKey), ErrorType>((ticket,
                patientKey));
        }
    }
}
