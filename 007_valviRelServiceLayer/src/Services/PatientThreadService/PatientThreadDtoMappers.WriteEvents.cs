using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using FloreyResponse = Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses.FloreyResponse;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// Mapping of a patient's answers and of the record-write attempts the server reports.
    /// </summary>
    public static partial class PatientThreadDtoMappers
    {
        /// <summary>
        /// One answer with its attachments (a deleted attachment keeps who deleted it and why)
        /// and what it writes to the record.
        /// </summary>
        private static PatientThreadContentFlorey.Response _MapFloreyResponse(FloreyResponse response, EntityMap entityMap)
        {
            if (response == null) return null;

            var display = new PatientThreadContentFlorey.FloreyResponseDisplay(response.DisplaySection ?? 0,
                response.DisplayQuestionBold ?? false, response.Question, response.Answer?.DisplayAnswer);
            var attachments = (response.Answer?.FloreyPatientAttachments ?? ImmutableArray<PatientThreadFloreyResponses.FloreyPatientAttachment>.Empty)
                .ToImmutableArray(x => new PatientThreadContentFlorey.PatientAttachment(x.AttachmentId,
                    x.Event?.IsSoftDelete == true
                        ? new PatientThreadContentFlorey.PatientAttachment.SoftDeleteEvent(entityMap.TryGetUser(x.Event.UserId), x.Event.Description, x.Event.EventTime)
                        : null));
            var recordItems = (response.Answer?.FloreyWriteToRecordItems ?? ImmutableArray<PatientThreadFloreyResponses.FloreyWriteToRecordData>.Empty)
                .ToImmutableArray(x => FloreyMappingHelpers.BuildFloreyWriteToRecordItem(response, x, attachments.Length));
            return new PatientThreadContentFlorey.Response(display, attachments, recordItems);
        }

        /// <summary>
        /// Attempts whose user or patient cannot be resolved are left out.
        /// </summary>
        private static ImmutableArray<PatientThreadWriteEvent> _MapWriteAttemptsEvents(PatientThreadWriteToRecordState state, EntityMap entityMap)
            => (state?.WriteToRecordAttemptEvents ?? ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty)
                .Select(x => _MapWriteAttemptEvent(x, entityMap))
                .FilterNotNullImmutableArray();

        /// <summary>
        /// Who last wrote to the record successfully, and when; both null when nobody has.
        /// </summary>
        private static (PatientThreadUser, DateTimeOffset?) _MapLastSuccessWriteAttempt(PatientThreadWriteToRecordState state, EntityMap entityMap)
        {
            var last = _MapWriteAttemptsEvents(state, entityMap).Where(x => x.WriteSuccess).OrderBy(x => x.WrittenAt).LastOrDefault();
            return (last?.WrittenBy, last?.WrittenAt);
        }
    }
}
