using System;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using Serilog;

namespace valviRel.UI.MessagePatient.Compose
{
    public static class SelfBookEligibility
    {
        public static Result MessageIsEligibleForSelfBook(MessagePatientState state, int selfBookScheduleAllowedWeeksIntoFuture)
        {
            // Checks run in order and the first failure wins, so its message is the one the user
            // sees.
            if (state.ActiveWorkflow == ActiveWorkflow.SelfBook)
            {
                return Result.Fail("Only 1 Self-Book link per message");
            }

            if (state.MessageDelivery == PatientAdviceMessageDelivery.Email)
            {
                return Result.Fail("Self-Book not available for emails");
            }

            if (state.ActiveWorkflow == ActiveWorkflow.Florey)
            {
                return Result.Fail("Self-Book not available for Florey Questionnaires");
            }

            if (state.ActiveWorkflow == ActiveWorkflow.VideoConsult)
            {
                return Result.Fail("Self-Book not available for Video Consultations");
            }

            // Any workflow beyond those rejected above, other than None and SMS, is logged and
            // refused, so a new workflow stays blocked until it is listed here.
            if (state.ActiveWorkflow != ActiveWorkflow.None && state.ActiveWorkflow != ActiveWorkflow.SMS)
            {
                Log.Warning("Unexpected workflow {Workflow}", state.ActiveWorkflow);
                return Result.Fail("Self-Book not available");
            }
	        
            // Zero or several scheduled messages both fail, which means First() below always has
            // exactly one item.
            if (state.MessagesState.ScheduledMessages.Length != 1)
            {
                return Result.Fail("Self-Book not available for multiple messages");
            }

            var firstScheduled = state.MessagesState.ScheduledMessages.First();

            if (firstScheduled.ShouldAllowPatientResponse)
            {
                return Result.Fail("Self-Book not available for allow response");
            }

            // Only Now, NextWorkingMorning, or a Custom send time under weeks*7 days ahead qualifies. With 2
            // weeks, a Custom send 13.5 days out passes and one 14 days out fails. With 0 weeks,
            // no Custom schedule passes.
            if (!(firstScheduled.SelectedSchedule == SelectedSchedule.Now ||
                  firstScheduled.SelectedSchedule == SelectedSchedule.NextWorkingMorning ||
                  (firstScheduled.SelectedSchedule == SelectedSchedule.Custom && firstScheduled.SendDateTime != null && firstScheduled.SendDateTime.Value.Subtract(DateTime.Now).TotalDays < (selfBookScheduleAllowedWeeksIntoFuture * 7))))
            {
                return Result.Fail(selfBookScheduleAllowedWeeksIntoFuture == 0 ? "Self-Book not available for scheduled messages" : $"Self-Book only available for scheduled messages within {selfBookScheduleAllowedWeeksIntoFuture} weeks");
            }
	        
            // Any attachment or an existing link gives the same attachment message.
            if (firstScheduled.Attachments.Length > 0 ||
                firstScheduled.Link != null)
            {
                return Result.Fail("Self-Book not available for attachments");
            }
	        
	        return Result.Succeed();
        }

        /// <summary>
        /// True only when the allowed window is at least one week; zero or a negative value turns
        /// off scheduling of self-book messages.
        /// </summary>
        public static bool SelfBookMessageIsEligibleForScheduling(int selfBookScheduleAllowedWeeksIntoFuture)
        {
            return selfBookScheduleAllowedWeeksIntoFuture > 0;
        }
    }
}
