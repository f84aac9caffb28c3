/*
 * Saves one conversation item from a ticket to a patient's medical record. FetchTicketAndWrite
 * loads the ticket through IApiClient and finds the item whose mapped content type and id both
 * match. It resolves any SNOMED codes through IMedicalCodeProvider, maps the transport item to a
 * PatientThreadItem and hands it to IWriteToRecordOrchestrator. Orchestrator errors are narrowed
 * to two ErrorType values, and a failed ticket or item lookup returns RequestFailed.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.PatientThread;
using valviRel.ServiceLayer.Services.PatientThreadService;
using Valvirel.Ticket.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.MedicalRecord;
using Serilog;
using Serilog.Events;
using WriteToRecordError = valviRel.ServiceLayer.Interfaces.WriteToRecord.WriteToRecordError;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using PatientThreadContentType = Valvirel.Ticket.PublicDto.PatientThreadContentType;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;
using PatientThreadSMS = Valvirel.Ticket.PublicDto.PatientThreadSMS;
using PatientThreadEmail = Valvirel.Ticket.PublicDto.PatientThreadEmail;
using PatientThreadNhsAppMessage = Valvirel.Ticket.PublicDto.PatientThreadNhsAppMessage;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class SaveConversationItemToRecordService : ISaveConversationItemToRecordService
    {
        private readonly IWriteToRecordOrchestrator _orchestrator;
        private readonly IApiClient _apiClient;
        private readonly IMedicalCodeProvider _medicalCodeProvider;

        public SaveConversationItemToRecordService(IWriteToRecordOrchestrator orchestrator, IApiClient apiClient, IMedicalCodeProvider medicalCodeProvider)
        {
            _orchestrator = orchestrator;
            _apiClient = apiClient;
            _medicalCodeProvider = medicalCodeProvider;
        }

        public async Task<Result<ErrorType>> FetchTicketAndWrite(int orgId, TicketIdentity ticketIdentity, string patientId, string itemId, ConversationItemContentType contentType, bool createAttachments, ImmutableArray<string>? snomedCodes)
        {
            // A failed fetch and a successful fetch with no ticket both end the request with
            // RequestFailed.
            var fetchTicket = await _apiClient.GetPatientThreadTicket(orgId, ticketIdentity, true);
            if (!fetchTicket.Success || fetchTicket.Result == null)
            {
                Log.Warning($"SaveConversationItemToRecord getting ticket failed");
                return Result.ErrorWithoutValue<ErrorType>(ErrorType.RequestFailed);
            }
            
            // Each thread entry is converted to its transport item and then filtered to the
            // requested type. _MapContentType is called inside that filter, so a None content type
            // throws when FirstOrDefault enumerates the query, provided the thread has at least
            // one entry.
            var threadItems = fetchTicket.Result.Thread.Select(_ => PatientThreadHelpers.GetPatientThreadItemFromType(_))
                .Where(_ => _MapContentType(contentType) == _.Type);
            // Both type and id must match; for example, content type PatientSms with itemId "a"
            // finds only an SMS item whose Id is "a", not an email with that id.
            var threadItemDto = threadItems
                .FirstOrDefault(_ => _.Id == itemId);
            // No match ends with RequestFailed, logged only at Debug level.
            if (threadItemDto == null)
            {
                Log.Debug("SaveConversationItemToRecordService failed to find thread item in ticket for saving to medical record");
                return Result.ErrorWithoutValue<ErrorType>(ErrorType.RequestFailed);
            }
            
            // A null SnomedCodes array becomes empty, so no code lookups run. Otherwise all codes
            // are looked up concurrently with Task.WhenAll, which keeps input order; for example,
            // two codes give a two-element MedicalCode array.
            var codes = snomedCodes ?? ImmutableArray<string>.Empty;
            var linkSnomedCodes = !codes.IsEmpty
                ? (await Task.WhenAll(codes.Select(_ => _medicalCodeProvider.GetMedicalCode(new MedicalCodeIdentity(_, Scheme.Snomed))))).ToImmutableArray()
                : ImmutableArray<MedicalCode>.Empty;
            // _MapToThreadItem returns null for unmapped transport types or mapping exceptions,
            // and that value goes to the orchestrator as it is.
            var threadItem = _MapToThreadItem(fetchTicket.Result, threadItemDto);
            
            var result = await _orchestrator.WriteThreadItem(orgId, threadItem, linkSnomedCodes, createAttachments);
            // Map converts the error value: MedicalRecordError becomes
            // ErrorType.MedicalRecordError, and every other write error becomes RequestFailed.
            return result
                .Map(err => err == WriteToRecordError.MedicalRecordError ? ErrorType.MedicalRecordError : ErrorType.RequestFailed);
        }

        /// <summary>
        /// Builds an EntityMap from the whole ticket as context, then picks a DTO mapper by the
        /// item's runtime type; label items also resolve their creating user from the map. Unknown
        /// types give null, and any mapping exception is logged and also gives null.
        /// </summary>
        private static PatientThreadItem _MapToThreadItem(PatientThreadTicket ticket, IPatientThreadTransportItem threadItemDto)
        {
            var mapContext = EntityMap.Create(ticket);
            try
            {
                return threadItemDto switch
                {
                    PatientThreadSMS sms => PatientThreadDtoMappers.MapSms(sms, mapContext),
                    PatientThreadEmail email => PatientThreadDtoMappers.MapPatientEmail(email, mapContext),
                    PatientThreadNhsAppMessage nhsAppMessage => PatientThreadDtoMappers.MapNhsAppMessage(nhsAppMessage, mapContext),
                    PatientThreadFloreyResponseNote florey => PatientThreadDtoMappers.MapFlorey(florey, mapContext),
                    PatientThreadTriageRequestNote triage => PatientThreadDtoMappers.MapPatientTriage(triage, mapContext),
                    PatientThreadPatientAppointmentRequestNote patientAppt => PatientThreadDtoMappers.MapPatientAppointmentRequest(patientAppt, mapContext),
                    PatientThreadLabel label => PatientThreadDtoMappers.MapLabel(label, mapContext, mapContext.TryGetUser(label.Message?.CreatedByUserId)),
                    _ => null
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while mapping ticket PatientThreadItem dto to PatientThreadItem");
                return null;
            }
        }

        /// <summary>
        /// Translates the request's content type to the ticket's thread content type.
        /// FloreyResponseNote and PatientSingleResponse both map to FloreyResponseItem, and None or
        /// any unlisted value throws ArgumentOutOfRangeException.
        /// </summary>
        private static PatientThreadContentType _MapContentType(ConversationItemContentType contentType)
        {
            switch (contentType)
            {
                case ConversationItemContentType.PatientSms:
                    return PatientThreadContentType.SMS;
                case ConversationItemContentType.PatientEmail:
                    return PatientThreadContentType.PatientEmail;
                case ConversationItemContentType.NhsAppMessage:
                    return PatientThreadContentType.NhsAppMessageItem;
                case ConversationItemContentType.FloreyResponseNote:
                case ConversationItemContentType.PatientSingleResponse:
                    return PatientThreadContentType.FloreyResponseItem;
                case ConversationItemContentType.PatientTriageRequestNote:
                    return PatientThreadContentType.PatientTriageResponseItem;
                case ConversationItemContentType.PatientAppointmentRequestNote:
                    return PatientThreadContentType.PatientAppointmentResponseItem;
                case ConversationItemContentType.LabelTag:
                    return PatientThreadContentType.Label;
                default:
                    throw new ArgumentOutOfRangeException(nameof(contentType), contentType, "Invalid content type");
            }
        }

        private static void _FnTrackResult(string context, bool? send, ImmutableArray<ConsultationItem> items, Result result, string conversationLabel)
        {
        } 
    }
}
