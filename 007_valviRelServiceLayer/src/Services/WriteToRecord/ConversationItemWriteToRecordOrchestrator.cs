/*
 * Turns one message conversation item into consultation items and writes them to a patient's
 * record. WriteConversationItemsToRecord fills one shared list in a fixed order: SNOMED-coded
 * comments (the given codes plus an optional external-email code), a sent-or-received comment when
 * the item has no notifications, the message text with attachment names, and attachment items when
 * requested. Each private helper appends to that list. A failure to build attachments returns
 * before anything is written. The finished list goes to the injected record writer through
 * ISystemCalls.TaskRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared.MedicalRecord;
using Serilog;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;

namespace valviRel.ServiceLayer.Services.WriteToRecord;

public class ConversationItemWriteToRecordOrchestrator : IConversationItemWriteToRecordOrchestrator
{
    private readonly IWriteToRecordOrchestrator _writeToRecordOrchestrator;
    private readonly ISystemCalls _systemCalls;
    private readonly IAttachmentConsultationItemFactory _attachmentConsultationItemFactory;
    private readonly IMedicalCodeProvider _medicalCodeProvider;

    public ConversationItemWriteToRecordOrchestrator(
        IWriteToRecordOrchestrator writeToRecordService,
        ISystemCalls systemCalls,
        IAttachmentConsultationItemFactory attachmentConsultationItemFactory,
        IMedicalCodeProvider medicalCodeProvider
    )
    {
        _writeToRecordOrchestrator = writeToRecordService;
        _systemCalls = systemCalls;
        _attachmentConsultationItemFactory = attachmentConsultationItemFactory;
        _medicalCodeProvider = medicalCodeProvider;
    }

    public async Task<Result<WriteToRecordError>> WriteConversationItemsToRecord(
        OrgId orgId,
        PatientKey patientKey,
        IReadOnlyCollection<string> snomedCodes,
        TicketIdentity? ticketIdentity,
        MessageConversationItem conversationItem,
        bool createAttachment
    )
    {
        var patientIdentity = patientKey.PatientIdentity;
        if (patientIdentity == null)
        {
            // A missing patient identity fails validation before any code lookup or attachment
            // fetch is started.
            return Result.Fail(WriteToRecordError.ValidationFailed);
        }

        // The list returned here becomes the shared list that every later step appends to, so
        // coded comments always come first in the written consultation.
        var medicalCodeItems = await _BuildMedicalCodeItemsForConversationItem(orgId.Id, snomedCodes, conversationItem);
        var items = medicalCodeItems;

        _AddCWCCommentIfApplicable(items, conversationItem, orgId.Id);
        _AddMessageContentIfPresent(items, conversationItem);
        var attachmentsResult = await _TryAddAttachmentsIfRequested(
            items,
            createAttachment,
            conversationItem,
            orgId,
            ticketIdentity
        );

        // Returning here means a failed attachment fetch writes nothing at all, not a partial note
        // without attachments.
        if (!attachmentsResult.Success) return attachmentsResult;

        // ToArray makes a fresh array, and the marshal call wraps it as an ImmutableArray without
        // a further copy, so later changes to the list cannot reach the write.
        var result = await _systemCalls.TaskRun(() => _writeToRecordOrchestrator.WriteToRecord(
            patientIdentity,
            ImmutableCollectionsMarshal.AsImmutableArray(items.ToArray()),
            nameof(WriteConversationItemsToRecord)
        ));


        // The mapping lambda ignores the writer's own error, so the caller sees only WriteFailed;
        // the writer logs the detail itself.
        return result.OrElse(_ => WriteToRecordError.WriteFailed);
    }

    public static string CreateTextForWriteToRecordItem(
        string text,
        IReadOnlyCollection<string> attachmentNames
    )
    {
        // Line breaks are condensed before non-breaking spaces become plain spaces, so
        // "a\r\n\r\nb" becomes "a\nb".
        var textWithSanitisedFormattingForRecord = _SanitiseFormattingForRecord(_CondenseWhiteSpace(text));

        if (attachmentNames.IsNullOrEmpty())
        {
            return textWithSanitisedFormattingForRecord;
        }

        var textWithConsultationNoteComment = $"{textWithSanitisedFormattingForRecord}\nAttachments:";

        // For text "Hi" and names "a.pdf" and "b.png", this yields
        // "Hi\nAttachments:\n\ta.pdf\n\tb.png".
        var textWithAttachmentNames = attachmentNames.Aggregate(
            textWithConsultationNoteComment,
            (current, name) => current + $"\n\t{name}"
        );

        return textWithAttachmentNames;
    }

    private static void _AddMessageContentIfPresent(
        List<ConsultationItem> items,
        MessageConversationItem conversationItem
    )
    {
        // Names are taken from every linked item's Description, not only from attachment items.
        // Only SimpleMessageContent produces a text comment here.
        var attachmentNames = _GetAttachmentNames(conversationItem);
        if (conversationItem.Content is SimpleMessageContent simpleMessageContent)
        {
            var commentLabel = CreateTextForWriteToRecordItem(simpleMessageContent.Message, attachmentNames);
            items.Add(ConsultationItemHelper.CreateComment(commentLabel));
        }
    }

    private async Task<Result<WriteToRecordError>> _TryAddAttachmentsIfRequested(
        List<ConsultationItem> items,
        bool createAttachment,
        MessageConversationItem conversationItem,
        OrgId orgId,
        TicketIdentity? ticketIdentity
    )
    {
        // Not requesting attachments and non-linked content both count as success, with nothing
        // added.
        if (!createAttachment || conversationItem.Content is not LinkedMessageContent linkedMessageContent)
        {
            return Result<WriteToRecordError>.Create();
        }

        var attachments = linkedMessageContent.LinkedItems.OfType<AttachmentLinkedItem>().ToList();
        if (!attachments.Any()) return Result<WriteToRecordError>.Create();

        var attachmentsResult =
            await _attachmentConsultationItemFactory.BuildClinicianAttachments(
                orgId, ticketIdentity, conversationItem, attachments);

        if (!attachmentsResult.Success)
        {
            Log.Warning(
                "WriteConversationItemsToRecord: Failed to fetch conversation attachments to save to record. OrgId: {orgId}, TicketIdentity: {ticketIdentity}, Error: {error}",
                orgId,
                ticketIdentity?.Id,
                attachmentsResult.Error
            );

            // The factory's own error is only logged; callers receive NoteMightBeStale.
            return Result.Fail(WriteToRecordError.NoteMightBeStale);
        }

        items.AddRange(attachmentsResult.Result);

        return Result<WriteToRecordError>.Create();
    }

    private static string _SanitiseFormattingForRecord(string text)
    {
        return text.Replace("\u00A0", " ");
    }

    private static string _CondenseWhiteSpace(string text)
    {
        return Regex.Replace(text, @"[\r\n]+", "\n");
    }

    private async Task<List<ConsultationItem>> _BuildMedicalCodeItemsForConversationItem(
        int orgId,
        IReadOnlyCollection<string> snomedCodes,
        MessageConversationItem messageConversationItem
    )
    {
        // Copying to a list lets the extra code be added without changing the caller's collection.
        var codesToWrite = snomedCodes.ToList();

        var externalEmailCode = _GetExternalEmailCodeForContactRecipient(
            orgId,
            messageConversationItem
        );

        if (externalEmailCode != null)
        {
            codesToWrite.Add(externalEmailCode);
        }

        // Lookups run concurrently, and WhenAll keeps their input order. Codes the provider cannot
        // resolve come back null and are dropped. Duplicate codes are not merged. Each remaining
        // code becomes a comment with empty text that carries a single coded term.
        return (await Task.WhenAll(codesToWrite.Select(x =>
                    _medicalCodeProvider.GetMedicalCode(new MedicalCodeIdentity(x, Scheme.SNOMED))
                ))
              )
             .Where(x => x != null)
             .Select(medicalCode => ConsultationItemHelper.CreateComment(
                          string.Empty,
                          null,
                          CodedTerm.Single(medicalCode)
                      )
                  )
             .ToList();
    }

    private static void _AddCWCCommentIfApplicable(
        List<ConsultationItem> items,
        MessageConversationItem messageConversationItem,
        int workspaceId
    )
    {
        // Any notification skips this comment. The external-email code is only added when a
        // notification exists, so the two never appear together.
        if (messageConversationItem.Notifications.Any()) return;

        // workspaceId is the org id compared as a string. For org 42, a user creator with
        // WorkspaceId "42" gets the sent text. Any other creator, including a non-user one, gets
        // the received text.
        var body = messageConversationItem.CreatedBy is UserCreator userCreator &&
                   userCreator.WorkspaceId == workspaceId.ToString()
                       ? "Sent to outside agency through Valvirel"
                       : "Received from outside agency through Valvirel";

        items.Add(ConsultationItemHelper.CreateComment(body));
    }

    private static IReadOnlyCollection<string> _GetAttachmentNames(MessageConversationItem messageConversationItem)
    {
        return messageConversationItem.Content is LinkedMessageContent linkedMessageContent
                   ? linkedMessageContent.LinkedItems.Select(i => i.Description).ToList()
                   : Array.Empty<string>();
    }

    private static string _GetExternalEmailCodeForContactRecipient(
        int orgId,
        MessageConversationItem messageConversationItem
    )
    {
        // The variable is true when no notification has a ContactRecipient, including when there
        // are no notifications, since All is true on an empty sequence.
        var hasContactRecipient = messageConversationItem.Notifications.All(
            n => n.Recipient is not ContactRecipient
        );

        if (hasContactRecipient) return null;

        // The creator test matches the one used for the sent-or-received comment, so the code
        // picked here agrees with that direction.
        if (messageConversationItem.CreatedBy is UserCreator userCreator &&
            userCreator.WorkspaceId == orgId.ToString())
        {
            return "408562003";
        }

        return "713776001";
    }
}
