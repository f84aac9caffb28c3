/*
 * Maps messaging-service conversation summary DTOs into UI ConversationSummary objects. Every
 * field is copied across one to one except two: the external patient id is converted through
 * PatientIdentityMapper, and a missing recipient is replaced by the caller's fallback.
 */
using System.Collections.Generic;
using System.Linq;
using valviRel.Shared.Classes;
using valviRel.UI.ExternalEmail.ConversationList;

namespace valviRel.UI.ExternalEmail
{
    public static class DtoToViewModelExtensions
    {
        public static IEnumerable<ConversationSummary> Map(this IEnumerable<Valvirel.ClinicianMessaging.PublicDto.ConversationSummary> conversations, string fallbackRecipient)
        {
            // Select is deferred, so mapping runs only when the result is enumerated, and runs
            // again on each enumeration.
            return conversations.Select(c => c.Map(fallbackRecipient));
        }

        private static ConversationSummary Map(this Valvirel.ClinicianMessaging.PublicDto.ConversationSummary conversation, string fallbackRecipient)
        {
            var patientExternalId = conversation.PatientExternalId;
            var patientDisplayName = conversation.PatientDisplayName;

            // Arguments are positional, so their order must follow the ConversationSummary
            // constructor's parameters exactly.
            return new ConversationSummary(conversation.Id, conversation.CaseReference,
                conversation.PatientId, PatientIdentityMapper.MapToPatientId(patientExternalId),
                patientDisplayName,
                conversation.AssignedUserId,
                conversation.AssignedGroupId,
                conversation.From, 
                conversation.To ?? fallbackRecipient,
                conversation.Preview,
                conversation.MessageCount,
                conversation.UnreadCount, conversation.LastUpdated,
                conversation.HasIncoming, conversation.HasOutgoing,
                conversation.IsArchived);
        }
    }
}
