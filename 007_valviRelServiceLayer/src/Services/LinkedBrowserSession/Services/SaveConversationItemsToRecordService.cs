/*
 * Writes items chosen from a ticket into a patient's medical record. The ticket is fetched and
 * validated first, which yields the ticket and patient key that both write paths need. Items are
 * then split by content type. Conversation items go by id to the conversation-item orchestrator,
 * and all other items go as full tuples to the patient-thread orchestrator. Thread items are
 * written first, and the first failure ends the run. Every failure comes back as a Result carrying
 * an ErrorType.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Retrieval;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Validation;
using Serilog;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class SaveConversationItemsToRecordService : ISaveConversationItemsToRecordService
    {
        private readonly IPatientThreadWriteToRecordOrchestrator _patientThreadOrchestrator;
        private readonly IConversationItemWriteToRecordOrchestrator _conversationItemOrchestrator;
        private readonly ITicketValidator _ticketValidator;

        public SaveConversationItemsToRecordService(
            IPatientThreadWriteToRecordOrchestrator patientThreadOrchestrator,
            IConversationItemWriteToRecordOrchestrator conversationItemOrchestrator,
            ITicketValidator ticketValidator)
        {
            _patientThreadOrchestrator = patientThreadOrchestrator;
            _conversationItemOrchestrator = conversationItemOrchestrator;
            _ticketValidator = ticketValidator;
        }
        
        /// <summary>
        /// Succeeds only when validation passes and each non-empty group is written. An empty item
        /// list therefore succeeds once the ticket validates, without writing anything.
        /// </summary>
        public async Task<Result<ErrorType>> FetchTicketAndWriteCategorisedItemsToRecord(
            int orgId,
            TicketIdentity ticketIdentity,
            string patientId,
            IReadOnlyCollection<(ConversationItemContentType ContentType, string ItemId, bool Selected)> items,
            bool createAttachments,
            IReadOnlyCollection<string> snomedCodes)
        {
            // Validation runs before the items are split, so an invalid ticket or patient id fails
            // even when no items are supplied. Its error and helper text are passed on unchanged.
            var ticketValidationResult = await _ticketValidator.FetchAndValidateTicketData(orgId, ticketIdentity, patientId);
            if (!ticketValidationResult.Success)
                return Result<ErrorType>.Fail(ticketValidationResult.Error.Value, ticketValidationResult.HelperText);
            
            var (ticket, patientKey) = ticketValidationResult.Result;
            var (conversationItemIds, items_) = _PartitionItemsByType(items);

            // Thread items are written before conversation items. If this write fails, the
            // conversation items are never attempted, and a completed thread write is not undone
            // here.
            if (items_.Any())
            {
                var conversationItemSaveResult = await _WriteItemsToRecord(orgId, ticketIdentity, patientKey, items_, createAttachments, snomedCodes, ticket);
                if (!conversationItemSaveResult.Success)
                    return conversationItemSaveResult;
            }

            if (conversationItemIds.Any())
            {
                var conversationResult = await _WriteConversationItemToRecord(orgId, ticketIdentity, patientKey, conversationItemIds, snomedCodes, ticket, createAttachments);
                if (!conversationResult.Success)
                    return conversationResult;
            }
        
            return Result<ErrorType>.Create();
        }

        private async Task<Result<ErrorType>> _WriteItemsToRecord(
            int orgId,
            TicketIdentity ticketIdentity,
            PatientKey patientKey,
            IReadOnlyCollection<(ConversationItemContentType ContentType, string ItemId, bool Selected)> items,
            bool createAttachments,
            IReadOnlyCollection<string> snomedCodes,
            PatientThreadTicket ticket)
        {
            // Resolves the requested items against the fetched ticket using the patient's
            // ServerId. Any mapping failure is returned before the orchestrator is called.
            var mappedItemsResult = TicketItemRetriever.GetPatientThreadItemsFromTicket(ticketIdentity, patientKey.ServerId, items, ticket);
            if (!mappedItemsResult.Success)
                return Result<ErrorType>.Fail(mappedItemsResult.Error.Value, mappedItemsResult.HelperText);

            var mappedItemsToWrite = mappedItemsResult.Result;
            // A null ticketIdentity or a null Id both yield an empty ConversationIdentity.
            // Otherwise the identity is built from the Id and the enum name of the ticket type.
            var threadIdentity = ticketIdentity?.Id == null
                ? ConversationIdentity.Empty()
                : ConversationIdentity.Create(ticketIdentity.Id, ticketIdentity.Type.ToString());
            
            var writeToRecordResult = await _patientThreadOrchestrator.WriteItemsToRecord(
                OrgId.Create(orgId),
                patientKey,
                mappedItemsToWrite,
                createAttachments,
                snomedCodes,
                threadIdentity);

            // Logs the outcome whether or not the write succeeded, with the ServerId of each
            // mapped item.
            Log.Information("SaveConversationItemsToRecordService: Finished writeToRecord for {@ticketIdentity} thread items {ticketItemId}: Result:{@result}",
                ticketIdentity,
                mappedItemsToWrite.Select(x => x.ServerId),
                writeToRecordResult);

            // OrElse is given _MapWriteToRecordError to turn the orchestrator's WriteToRecordError
            // into the ErrorType returned to the caller.
            return writeToRecordResult
                .OrElse(_MapWriteToRecordError);
        }

        /// <summary>
        /// Splits the items in one pass and keeps input order within each group. For example,
        /// [(ConversationItem, "a", true), (another type, "b", false)] gives (["a"], [(another
        /// type, "b", false)]). Only the ItemId of a conversation item is kept, so its Selected
        /// flag is dropped.
        /// </summary>
        private static (IReadOnlyCollection<string> ConversationItemIds, IReadOnlyCollection<(ConversationItemContentType ContentType, string ItemId, bool Selected)> ThreadItemTuples) _PartitionItemsByType(
            IReadOnlyCollection<(ConversationItemContentType ContentType, string ItemId, bool Selected)> items)
        {
            // Both builders are sized to the full input count, the most either group can hold.
            var conversationItems = ImmutableArray.CreateBuilder<string>(items.Count);
            var threadItems = ImmutableArray.CreateBuilder<(ConversationItemContentType ContentType, string ItemId, bool Selected)>(items.Count);
            
            foreach (var item in items)
            {
                if (item.ContentType == ConversationItemContentType.ConversationItem)
                {
                    conversationItems.Add(item.ItemId);
                    continue;
                }

                threadItems.Add(item);
            }

            return (conversationItems.ToImmutable(), threadItems.ToImmutable());
        }

        private async Task<Result<ErrorType>> _WriteConversationItemToRecord(
            int orgId,
            TicketIdentity ticketIdentity,
            PatientKey patientKey,
            IReadOnlyCollection<string> conversationItemIds,
            IReadOnlyCollection<string> snomedCodes,
            PatientThreadTicket ticket,
            bool createAttachments)
        {
            // Checks the collected ids against the ticket and returns one conversation item, whose
            // Id is logged below. A failure here returns before the orchestrator is called.
            var conversationItemToWriteResult = TicketItemRetriever.ValidateAndGetConversationItem(
                ticketIdentity,
                conversationItemIds,
                ticket);

            if (!conversationItemToWriteResult.Success)
                return Result<ErrorType>.Fail(conversationItemToWriteResult.Error.Value, conversationItemToWriteResult.HelperText);
            
            var messageConversationItemToWrite = conversationItemToWriteResult.Result;
            // Unlike the thread path, this orchestrator receives ticketIdentity itself rather than
            // a ConversationIdentity built from it.
            var writeToRecordResult = await _conversationItemOrchestrator.WriteConversationItemsToRecord(
                OrgId.Create(orgId),
                patientKey,
                snomedCodes,
                ticketIdentity,
                messageConversationItemToWrite,
                createAttachments);

            Log.Information("SaveConversationItemsToRecordService: Finished writeToRecord for {@ticketIdentity} thread item {ticketItemId}: Result:{@result}",
                ticketIdentity,
                messageConversationItemToWrite.Id,
                writeToRecordResult);

            return writeToRecordResult
                .OrElse(_MapWriteToRecordError);
        }

        /// <summary>
        /// Only a failed write to the medical record is reported as a medical-record error; every
        /// other failure becomes RequestFailed.
        /// </summary>
        private static ErrorType _MapWriteToRecordError(WriteToRecordError err)
        {
            switch (err)
            {
                case WriteToRecordError.WriteFailed:
                    return ErrorType.MedicalRecordError;
                default:
                    return ErrorType.RequestFailed;
            }
        }
    }
}
