/*
 * Converts patient-thread content (outbound SMS, email and NHS app messages, patient-initiated
 * requests, Florey questionnaire responses and conversation labels) into consultation items for
 * writing to a medical record. The outbound mappers render each message with
 * _GenerateMessageTextForConsultation, join the results into one comment, and stamp it with the
 * current time from _systemCalls. The request and Florey mappers are async: they build attachment
 * items through the attachments factory, turn a non-null build error into a MapConsultationError,
 * and otherwise combine the attachments with items made by ConsultationItemGenerator. Coded terms
 * come from _medicalCodeProvider, and a code that is not found leaves its comment uncoded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalCodes;
using valviRel.Shared.MedicalRecord;
using Serilog;
using MedicalCode = valviRel.Shared.MedicalRecord.MedicalCode;

namespace valviRel.ServiceLayer.Services.WriteToRecord;

public class PatientThreadConsultationItemMapper : IPatientThreadConsultationItemMapper
{
    private readonly IMedicalCodeProvider _medicalCodeProvider;
    /// <summary>
    /// Clock source for consultation timestamps and for deciding whether a scheduled message is
    /// still pending.
    /// </summary>
    private readonly ISystemCalls _systemCalls;
    private readonly IAttachmentConsultationItemFactory _attachmentsFactory;

    public PatientThreadConsultationItemMapper(
        IMedicalCodeProvider medicalCodeProvider,
        ISystemCalls systemCalls,
        IAttachmentConsultationItemFactory attachmentsFactory)
    {
        _medicalCodeProvider = medicalCodeProvider;
        _attachmentsFactory = attachmentsFactory;
        _systemCalls = systemCalls;
    }

    /// <summary>
    /// Returns two items in fixed order: the mobile number coded as a mobile phone, then every
    /// message's text joined into one comment coded as an SMS sent to the patient.
    /// </summary>
    public ImmutableArray<ConsultationItem> MapFromSms(IReadOnlyCollection<PatientThreadContentSMS> smsContent,
        string mobileNumber, DateTimeOffset createdAt, bool isFromScribeConsultation)
    {
        var mobileNumberConsultationItem =
            _CreateConsultationItem(mobileNumber, PatientAdviceCodes.MobilePhoneSnomed);

        var sendSmsConsultationItem = _CreateConsultationItem(
            smsContent.Select(m => _GenerateMessageTextForConsultation(m, createdAt, isFromScribeConsultation))
                .ToJoinedWithNewline(),
            PatientAdviceCodes.SmsSentToPatientSnomed);

        return new[] { mobileNumberConsultationItem, sendSmsConsultationItem }.ToImmutableArray();
    }

    /// <summary>
    /// Returns the joined message text, coded as an email sent, first, then an uncoded line naming
    /// the recipient address.
    /// </summary>
    public ImmutableArray<ConsultationItem> MapFromEmail(IReadOnlyCollection<PatientThreadContentEmail> emailContent, string emailAddress,
        DateTimeOffset createdAt, bool isFromScribeConsultation)
    {
        var sendSmsConsultationItem = _CreateConsultationItem(
            emailContent.Select(m => _GenerateMessageTextForConsultation(m, createdAt, isFromScribeConsultation))
                        .ToJoinedWithNewline(), PatientAdviceCodes.EmailSenttoPatientSnomed);
        var sendEmailWithUsernameConsultationItem = _CreateConsultationItem($"Email sent to: {emailAddress}");

        return new[] { sendSmsConsultationItem, sendEmailWithUsernameConsultationItem }.ToImmutableArray();
    }

    /// <summary>
    /// Neither item passes any codes to _CreateConsultationItem, so both NHS app items are plain
    /// uncoded comments.
    /// </summary>
    public ImmutableArray<ConsultationItem> MapFromNhsAppMessage(
        IReadOnlyCollection<PatientThreadContentNhsAppMessage> nhsAppContent, DateTimeOffset createdAt,
        bool isFromScribeConsultation)
    {
        var consultationItems = new[]
        {
            _CreateConsultationItem(nhsAppContent.Select(m =>
                _GenerateMessageTextForConsultation(m, createdAt, isFromScribeConsultation)).ToJoinedWithNewline()),
            _CreateConsultationItem("NHS app message sent")
        };

        return consultationItems.ToImmutableArray();
    }

    public async Task<WrappedResult<ImmutableArray<ConsultationItem>, MapConsultationError>> TryMapFromPatientInitiated(
        PatientThreadPatientInitiated patientInitiatedNote, OrgId orgId, PatientKey patientKey,
        bool createAttachments)
    {
        var patientInitiatedContent = patientInitiatedNote.Message;

        var responses = patientInitiatedContent.Responses;

        // An empty response list fails with NoteInvalid before the attachments factory is called,
        // so no attachment work is done for such a note.
        if (responses.IsEmpty)
        {
            Log.Warning("TryMapFromTriageResponses: Expected at least one response to save to medical record");
            return WrappedResult.FailStruct<ImmutableArray<ConsultationItem>, MapConsultationError>(
                MapConsultationError.NoteInvalid);
        }

        // The request type sets both the attachment owner type and whether the patient request
        // comment gets a coded term.
        var isTriage = patientInitiatedContent.ContentRequestType ==
            PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage;

        var buildMediaAttachments = await _attachmentsFactory.BuildPatientAttachments(
            patientInitiatedContent.Responses,
            orgId,
            patientKey,
            createAttachments, isTriage ? AttachmentOwnerType.TriageRequest : AttachmentOwnerType.AppointmentRequest);

        // Any non-null error stops the mapping: FetchFailed becomes FetchMediaFailed and every
        // other error becomes Unknown.
        if (buildMediaAttachments.Error != null)
        {
            return WrappedResult.FailStruct<ImmutableArray<ConsultationItem>, MapConsultationError>(
                buildMediaAttachments.Error == BuildAttachmentsError.FetchFailed
                    ? MapConsultationError.FetchMediaFailed
                    : MapConsultationError.Unknown);
        }

        // Non-triage requests get a null coded term, as do triage requests whose code the provider
        // cannot find, so the request comment is then plain text.
        var requestComment = isTriage
                ? await _GetCodedTerm(new MedicalCodeIdentity("1068881000000101", Scheme.SNOMED))
                : null;

        var patientRequestItem =
            ConsultationItemHelper.CreateComment(
                patientInitiatedContent.AppendRequestType("Patient request"),
                codedTerm: requestComment);

        var initialConsultationItems = ImmutableArray
                                       .Create(patientRequestItem);

        var consultationItemGenerator = new ConsultationItemGenerator(_medicalCodeProvider);

        // Write-to-record items with a blank answer and no code are dropped; an item is kept if it
        // has either one.
        var responseConsultationItems = await responses
            .SelectMany(x => x.FloreyWriteToRecordItems)
            .Where(y => !y.Answer.IsNullEmptyOrWhiteSpace() || y.Code != null)
            .ToImmutableArrayAsync(consultationItemGenerator.MapToConsultationItem);

        // The note is added only when the patient was matched as Suggested rather than through a
        // verified number.
        var confidenceItem = patientInitiatedContent.InitialMatchType == PatientThreadContentPatientInitiated.PatientMatchType.Suggested 
            ? ConsultationItemHelper.CreateComment("(Note: This patient did not verify their registered phone number)") 
            : null;
        
        // The final order is the request comment, the response items, the attachment items, the
        // optional confidence note and, last, a received-on comment built from the note's
        // CreatedAt.
        var result = initialConsultationItems.AddRange(responseConsultationItems);
        result = result
                 .AddRange(buildMediaAttachments.Result)
                 .AddIfNotNull(confidenceItem);
                 
        return WrappedResult.Create<ImmutableArray<ConsultationItem>, MapConsultationError>(result.Add(ConsultationItemGenerator.CreateReceivedOnComment(patientInitiatedNote.CreatedAt)));
    }

    public async Task<WrappedResult<ImmutableArray<ConsultationItem>, MapConsultationError>> TryMapFromFloreyResponses(
        PatientThreadFlorey floreyNote, OrgId orgId, PatientKey patientKey,
        bool createAttachments)
    {
        // Unlike the patient-initiated path, empty responses are not rejected here;
        // responses.Any() is passed to the generator, and the initial items are built before
        // attachments are fetched.
        var responses = floreyNote.Message.Responses;

        var initialConsultationItems = await new ConsultationItemGenerator(_medicalCodeProvider)
            .GenerateInitialConsultationItems(floreyNote.CreatedAt, responses.Any(),
                responses.SelectMany(x => x.FloreyWriteToRecordItems).ToImmutableArray(),
                floreyNote.Message.GeneralCodes);

        var buildFloreyAttachments = await _attachmentsFactory.BuildPatientAttachments(
            responses,
            orgId,
            patientKey,
            createAttachments, AttachmentOwnerType.FloreyResponse);

        if (buildFloreyAttachments.Error != null)
        {
            return WrappedResult.FailStruct<ImmutableArray<ConsultationItem>, MapConsultationError>(
                buildFloreyAttachments.Error == BuildAttachmentsError.FetchFailed
                    ? MapConsultationError.FetchMediaFailed
                    : MapConsultationError.Unknown);
        }

        return WrappedResult.Create<ImmutableArray<ConsultationItem>, MapConsultationError>(
            initialConsultationItems.AddRange(buildFloreyAttachments.Result));
    }

    public async Task<ConsultationItem> MapFromConversationLabel(string conversationLabel, DateTimeOffset createdAt)
    {
        // SingleOrDefault throws if more than one entry has this label; an unknown label yields
        // the default pair, whose Value goes on to the code lookup.
        var snomedCode = PatientOutcomeCodes.MedicalCodes.SingleOrDefault(x => x.Key == conversationLabel).Value;

        var conversationLabelCode = await _GetCodedTerm(new MedicalCodeIdentity(snomedCode, Scheme.SNOMED));

        // The leading newline separates this outcome from text before it; the saved date comes
        // from createdAt's own clock time, while the consultation date is the current time.
        return ConsultationItemHelper.CreateComment(
            $"\nPatient Outcome {conversationLabel} saved on {createdAt.DateTime.ToUKDate()}",
            codedTerm: conversationLabelCode,
            consultationDateTime: _systemCalls.DateTimeNow);
    }

    private string _GenerateMessageTextForConsultation<T>(T message, DateTimeOffset createdAt,
        bool isFromScribeConsultation)
        where T : PatientThreadContentMessage
    {
        // The preamble is passed as null for non-scribe messages, leaving that section to
        // RenderMessageSections.
        var scribePreamble = isFromScribeConsultation
            ? "Message composed using Valvirel Scribe"
            : null;

        var sentTimeLine = _GetMessageSentTimeLine(createdAt, message.DeliveryScheduledFor);
        var renderedMessage = PatientMessageBuilder.RenderMessageSections(scribePreamble, message.MessageBody, sentTimeLine);
        // The leading newline adds a blank line between messages on top of the joining newline,
        // e.g. messages A and B give "\nA", newline, "\nB".
        return $"\n{renderedMessage}";
    }

    private string _GetMessageSentTimeLine(DateTimeOffset createdAt, DateTimeOffset? scheduledFor)
    {
        // Only a schedule time still in the future gives the "Scheduled" line, shown in the
        // offset's own clock time; a past schedule time is reported as the actual send time.
        if (scheduledFor is { } scheduleTime && scheduleTime > _systemCalls.DateTimeOffsetNow)
        {
            return $"Scheduled to send on {scheduledFor.Value.DateTime.ToUKDateTime()}";
        }

        // With no schedule, the note's creation time is reported as the send time, e.g. createdAt
        // 09:15 and scheduledFor null give "Sent on <date> at 09:15" in local time.
        var actualSentTime = scheduledFor ?? createdAt;

        // The date and the hour and minute both come from the machine's local time.
        return $"Sent on {actualSentTime.LocalDateTime.ToUKDate()} at {actualSentTime.LocalDateTime:HH:mm}";
    }

    /// <summary>
    /// Passing no codes gives a null coded term; every item gets the mapping time as its
    /// consultation date, not the message's own time.
    /// </summary>
    private ConsultationItem _CreateConsultationItem(string freeText, params MedicalCode[] codes)
    {
        var codedTerm = codes.Any()
            ? new CodedTerm(codes.ToImmutableArray())
            : null;

        return ConsultationItemHelper.CreateComment(freeText, codedTerm: codedTerm,
            consultationDateTime: _systemCalls.DateTimeNow);
    }

    /// <summary>
    /// A code the provider does not return becomes a null coded term instead of an error, so
    /// callers still produce an uncoded comment.
    /// </summary>
    private async Task<CodedTerm?> _GetCodedTerm(MedicalCodeIdentity codeIdentity)
    {
        var medicalCode = await _medicalCodeProvider.GetMedicalCode(codeIdentity);

        return medicalCode != null
            ? CodedTerm.Single(medicalCode)
            : null;
    }
}
