/*
 * Immutable state of a Florey questionnaire message being written: body, signoff, chosen template,
 * schedule, assignee and whether the user has edited it. Each With method copies every field,
 * swaps one, and marks the message as modified by the user. GenerateMessage puts together the
 * body, the questionnaire link, the signoff and the organisation name. GetValidation builds that
 * text with the example link to count characters, then adds checks for an empty body and a missing
 * patient date of birth.
 */
using System;
using System.Collections.Immutable;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class PatientAdviceFlorey
    {
        /// <summary>
        /// Starting value: empty body and signoff, no template or assignee, no schedule times,
        /// sending now, and not yet edited.
        /// </summary>
        public static PatientAdviceFlorey Empty { get; } = new PatientAdviceFlorey(
            string.Empty, string.Empty, null, false,
            ImmutableArray<DateTime>.Empty, MessageEditState.UnmodifiedByUser, SelectedSchedule.Now, null);

        public PatientAdviceFlorey(string messageBody,
            string messageSignoff,
            FloreyMessageTemplate selectedTemplate,
            bool canSendMultiple,
            ImmutableArray<DateTime> scheduleTimes,
            MessageEditState messageEditState,
            SelectedSchedule selectedSchedule,
            Assignee assignee)
        {
            MessageBody = messageBody;
            MessageSignoff = messageSignoff;
            SelectedTemplate = selectedTemplate;
            CanSendMultiple = canSendMultiple;
            ScheduleTimes = scheduleTimes;
            MessageEditState = messageEditState;
            SelectedSchedule = selectedSchedule;
            Assignee = assignee;
        }

        public string MessageBody { get; }
        public string MessageSignoff { get; }
        public FloreyMessageTemplate SelectedTemplate { get; }
        public bool CanSendMultiple { get; }
        public ImmutableArray<DateTime> ScheduleTimes { get; }
        public SelectedSchedule SelectedSchedule { get; }
        public MessageEditState MessageEditState { get; }
        public Assignee Assignee { get; }

        public PatientAdviceFlorey WithMessageBody(string messageBody) => new PatientAdviceFlorey(messageBody,
            MessageSignoff, SelectedTemplate, CanSendMultiple, ScheduleTimes, MessageEditState.ModifiedByUser,
            SelectedSchedule, Assignee);

        public PatientAdviceFlorey WithMessageSignoff(string messageSignoff) => new PatientAdviceFlorey(MessageBody,
            messageSignoff, SelectedTemplate, CanSendMultiple, ScheduleTimes, MessageEditState.ModifiedByUser,
            SelectedSchedule, Assignee);

        public PatientAdviceFlorey WithScheduleDates(ImmutableArray<DateTime> scheduleTimes) => new PatientAdviceFlorey(MessageBody, MessageSignoff,
            SelectedTemplate, CanSendMultiple, scheduleTimes, MessageEditState.ModifiedByUser, SelectedSchedule, Assignee);

        /// <summary>
        /// A null date clears the schedule to an empty array, while a value becomes a one-element
        /// schedule holding that single send time.
        /// </summary>
        public PatientAdviceFlorey WithSelectedScheduleAndDates(DateTime? scheduleTimes, SelectedSchedule selectedSchedule) => new PatientAdviceFlorey(MessageBody, MessageSignoff,
            SelectedTemplate, CanSendMultiple, scheduleTimes != null ? ImmutableArray.Create(scheduleTimes.Value) : ImmutableArray<DateTime>.Empty,
            MessageEditState.ModifiedByUser, selectedSchedule, Assignee);

        public PatientAdviceFlorey WithAssignee(Assignee assignee) => new PatientAdviceFlorey(
            MessageBody, MessageSignoff, SelectedTemplate, CanSendMultiple, ScheduleTimes, MessageEditState.ModifiedByUser,
            SelectedSchedule, assignee);

        public MessageValidations<MessageValidity> GetValidation(OrganisationIdentity organisation,
            IPatientDemographics patientDemographics, PatientAdviceMessageDelivery delivery, int messageCharacterLimit)
        {
            // Built with the example link, so the character count includes a link address instead
            // of the placeholder phrase.
            var message = GenerateMessage(organisation, useExampleUrl: true);
            // The character-count result is the collection that the checks below add to.
            var result = PatientAdviceValidityHelper.GetCharacterCountValidation(message, delivery, messageCharacterLimit);

            if (MessageBody.IsNullEmptyOrWhiteSpace())
                result.Add(new MessageValidity(MessageValidityType.NoContent, null));

            // Checked whatever the content is, so a blank message for a patient without a date of
            // birth carries both errors.
            if (patientDemographics.DateOfBirth == null)
                result.Add(new MessageValidity(MessageValidityType.PatientMissingDateOfBirth, "This patient does not have a recorded date of birth, which is required to send a Florey. Please set the date of birth in the patient's record to send this Florey."));

            return result;
        }

        public string GenerateMessage(OrganisationIdentity organisation, bool useExampleUrl)
        {
            // A blank body gives an empty message with no link, signoff or organisation name.
            if (MessageBody.IsNullEmptyOrWhiteSpace()) return string.Empty;
            var linkLines = GenerateMessageLinks(useExampleUrl);
            var messageTail = GenerateMessageTail(organisation);

            // Sections go in the order body, link block, signoff, organisation name; TrimEnd
            // strips any trailing whitespace from the combined text.
            return MessageRenderer.RenderSections(MessageBody, linkLines, MessageSignoff, messageTail)
                .TrimEnd();
        }

        public static string GenerateMessageLinks(bool useExampleUrl)
        {
            var floreyLink = MessageRenderer.RenderSections(
                $"Please complete this questionnaire: {LinkLineGenerator.GeneratePatientPortalLinkText(useExampleUrl)}");

            return PatientMessageBuilder.GenerateLinkSectionWithNewlineSpacing(floreyLink);
        }

        /// <summary>
        /// A null organisation gives null rather than an empty string.
        /// </summary>
        public static string GenerateMessageTail(OrganisationIdentity organisation) => organisation?.Name.TrimSafe();

        /// <summary>
        /// Compares body, signoff, template content, CanSendMultiple and schedule times; edit
        /// state, selected schedule and assignee are not compared. Two null templates count as
        /// equal.
        /// </summary>
        public bool AreSameContent(PatientAdviceFlorey other) =>
            other != null &&
            MessageBody == other.MessageBody &&
            MessageSignoff == other.MessageSignoff &&
            (SelectedTemplate?.AreSameContent(other.SelectedTemplate) ?? other.SelectedTemplate == null) &&
            CanSendMultiple == other.CanSendMultiple &&
            ScheduleTimes.SequenceEqual(other.ScheduleTimes);
    }
}
