/*
 * Declares Florey enrolment: checking whether the patient in a session can be enrolled for a
 * template's condition, and enrolling from that template against a ticket with an assignee.
 * SessionKey and FloreyMessageTemplate are aliased to the Domain types, and TicketIdentity to the
 * ServiceLayer.Entities type.
 */
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Constants;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Ticket.PublicDto;
using SessionKey = valviRel.Domain.SessionKey;
using FloreyMessageTemplate = valviRel.Domain.FloreyMessageTemplate;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IFloreyEnrolmentService
    {
        Task<FloreyCanEnrolResult> CanPatientBeEnrolledForCondition(SessionKey sessionKey, FloreyMessageTemplate floreyMessageTemplate);
        /// <summary>
        /// The outcome wraps a SendAdviceResult from the PatientMessaging public DTOs.
        /// </summary>
        Task<WrappedResult<SendAdviceResult>> EnrolFromTemplate(SessionKey sessionKey, TicketIdentity ticketIdentity, FloreyMessageTemplate floreyMessageTemplate, PatientThreadAssignee floreyAssignee);
    }
}
