/*
 * Holds the content and settings of a self-book link message as an immutable value, and turns them
 * into the text sent to a patient. Each With method copies every field into a new instance,
 * changing only the given ones, and all except WithReset mark the result as modified by the user.
 * GenerateMessage joins four sections in order: the body, a link line built by the static
 * GenerateMessageLink with this instance's expiry, the sign-off, and the organisation name.
 * GetValidation runs that same message with an example URL through a character-count check, then
 * adds errors for a blank body or a missing patient date of birth.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;


namespace valviRel.Domain
{
    public class PatientAdviceSelfBookLink
    {
        /// <summary>
        /// Template texts are private and can only be read through GenerateQuickReplyTemplateBody
        /// and GenerateComposeTemplateBody, each of which puts the greeting before them.
        /// </summary>
        private const string _defaultQuickReplyTemplateBody = @"Thanks for sending an online request to us. This has been reviewed and we’d like you to book a telephone appointment.";
        private const string _defaultComposeTemplateBody = @"We'd like you to book an appointment.";
        public const string DefaultTemplateSignOff = @"Thanks,";

        /// <summary>
        /// Shared starting value: empty strings for body, sign-off and tail, a two-day link expiry,
        /// unmodified edit state, SelectedSchedule.Now, and null for every other optional setting.
        /// </summary>
        public static PatientAdviceSelfBookLink Empty { get; } = new PatientAdviceSelfBookLink(string.Empty, string.Empty, string.Empty, null, null, null, null, null, 
            2, MessageEditState.UnmodifiedByUser, false, null, null, null, null, SelectedSchedule.Now, null);

        /// <summary>
        /// Assigns every argument unchanged, with no checks, so null strings and empty clinician
        /// arrays are stored as given.
        /// </summary>
        public PatientAdviceSelfBookLink(string messageBody, string messageSignOff, string messageTail, bool? isTelephone, string slotType, string targetOdsCode, 
            string targetOdsName, string snomedConceptId, int linkExpiryInDays, MessageEditState messageEditState, bool? isSpecificClinicianPatientExperienceEnabled, 
            ImmutableArray<int>? clinicianGroupIds, ImmutableArray<ImmutableArray<string>>? clinicianNames,
            DateTime? sendTime, DateTime? smartDelaySendTime, SelectedSchedule selectedSchedule, (DateTime StartDate, DateTime EndDate, TimeSpan Time)? availabilityRestriction)
        {
            MessageBody = messageBody;
            MessageSignOff = messageSignOff;
            MessageTail = messageTail;
            IsTelephone = isTelephone;
            SlotType = slotType;
            MessageEditState = messageEditState;
            TargetOdsCode = targetOdsCode;
            SnomedConceptId = snomedConceptId;
            LinkExpiryInDays = linkExpiryInDays;
            IsSpecificClinicianPatientExperienceEnabled = isSpecificClinicianPatientExperienceEnabled;
            ClinicianGroupIds = clinicianGroupIds;
            ClinicianNames = clinicianNames;
            SendTime = sendTime;
            SmartDelaySendTime = smartDelaySendTime;
            SelectedSchedule = selectedSchedule;
            TargetOdsName = targetOdsName;
            AvailabilityRestriction = availabilityRestriction;
        }
        public string MessageBody { get; }
        public string MessageSignOff { get; }
        public string MessageTail { get; }        
        public MessageEditState MessageEditState { get; }
        public bool? IsTelephone { get; }
        public string SlotType { get; }
        public string SnomedConceptId { get; }
        public string TargetOdsCode { get; }
        public string TargetOdsName { get; }
        public int LinkExpiryInDays { get; }
        public bool? IsSpecificClinicianPatientExperienceEnabled { get; }
        public ImmutableArray<int>? ClinicianGroupIds { get; }
        public ImmutableArray<ImmutableArray<string>>? ClinicianNames { get; }
        public DateTime? SendTime { get; }
        public DateTime? SmartDelaySendTime { get; }
        public SelectedSchedule SelectedSchedule { get; private set; }
        public (DateTime StartDate, DateTime EndDate, TimeSpan Time)? AvailabilityRestriction { get; }

        /// <summary>
        /// Editing the body always sets ModifiedByUser, even when the new text equals the old one.
        /// </summary>
        public PatientAdviceSelfBookLink WithMessageBody(string messageBody)
        {
            return new PatientAdviceSelfBookLink(messageBody, this.MessageSignOff, this.MessageTail, this.IsTelephone, this.SlotType, this.TargetOdsCode, 
                this.TargetOdsName, this.SnomedConceptId, this.LinkExpiryInDays, MessageEditState.ModifiedByUser, this.IsSpecificClinicianPatientExperienceEnabled, 
                this.ClinicianGroupIds, this.ClinicianNames, this.SendTime, this.SmartDelaySendTime, this.SelectedSchedule, this.AvailabilityRestriction);
        }

        /// <summary>
        /// Copies every other field and sets ModifiedByUser, the same as WithMessageBody.
        /// </summary>
        public PatientAdviceSelfBookLink WithMessageSignOff(string messageSignOff)
        {
            return new PatientAdviceSelfBookLink(this.MessageBody, 
                messageSignOff, 
                this.MessageTail, 
                this.IsTelephone, 
                this.SlotType, 
                this.TargetOdsCode, 
                this.TargetOdsName,
                this.SnomedConceptId, 
                this.LinkExpiryInDays, 
                MessageEditState.ModifiedByUser,
                this.IsSpecificClinicianPatientExperienceEnabled,
                this.ClinicianGroupIds,
                this.ClinicianNames, 
                this.SendTime,
                this.SmartDelaySendTime,
                this.SelectedSchedule, 
                this.AvailabilityRestriction);
        }

        /// <summary>
        /// Replaces the send time, schedule and availability restriction together, so a caller
        /// changing one must pass the current values of the other two; SmartDelaySendTime is kept.
        /// </summary>
        public PatientAdviceSelfBookLink WithSchedule(DateTime? sendTime, SelectedSchedule selectedSchedule, (DateTime StartDate, DateTime EndDate, TimeSpan Time)? availabilityRestriction)
            => new PatientAdviceSelfBookLink(
                this.MessageBody, this.MessageSignOff, this.MessageTail, this.IsTelephone, this.SlotType, this.TargetOdsCode, this.TargetOdsName, this.SnomedConceptId, this.LinkExpiryInDays, MessageEditState.ModifiedByUser, this.IsSpecificClinicianPatientExperienceEnabled, this.ClinicianGroupIds, this.ClinicianNames, sendTime, this.SmartDelaySendTime, selectedSchedule, availabilityRestriction);

        /// <summary>
        /// Rebuilds the link from the given settings with the edit state the caller passes, and
        /// keeps only MessageTail from the current instance.
        /// </summary>
        public PatientAdviceSelfBookLink WithReset(string messageBody, string messageSignOff, bool isTelephone, string slotType, string targetOdsCode,
            string targetOdsName, string snomedConceptId, int linkExpiryInDays, MessageEditState messageEditState, bool? isSpecificClinicianEnabled,
            ImmutableArray<int>? clinicianGroupIds, ImmutableArray<ImmutableArray<string>>? clinicianNames, DateTime? sendTime, DateTime? smartDelaySendTime, 
            SelectedSchedule selectedSchedule, (DateTime StartDate, DateTime EndDate, TimeSpan Time)? availabilityWindow) =>
            new PatientAdviceSelfBookLink(messageBody, messageSignOff, this.MessageTail, isTelephone, slotType, targetOdsCode, targetOdsName, snomedConceptId, linkExpiryInDays, messageEditState, isSpecificClinicianEnabled, 
                clinicianGroupIds, clinicianNames, sendTime, smartDelaySendTime, selectedSchedule, availabilityWindow);

        /// <summary>
        /// Validation must be done based on the current state and not from PatientAdviceModel, as if None didn't have Tag then it doesn't bubble up to PatientAdviceModel
        /// That could happen if a user goes SMS-Email->Self Book Link->Direct Consult->None
        /// </summary>
        public MessageValidations<MessageValidity> GetValidation(OrganisationIdentity organisation, IPatientDemographics patientDemographics, PatientAdviceMessageDelivery delivery, int messageCharacterLimit)
        {
            // The example URL stands in for the real link so the length check counts a link line;
            // a blank body gives an empty message here and is reported below as NoContent instead.
            var result = PatientAdviceValidityHelper.GetCharacterCountValidation(GenerateMessage(organisation, useExampleUrl: true), delivery,
                 messageCharacterLimit);

            // Whitespace-only bodies count as empty, matching the early return in GenerateMessage.
            if (MessageBody.IsNullEmptyOrWhiteSpace() == true)
            {
                result.Add(new MessageValidity(MessageValidityType.NoContent, null));
            }

            // patientDemographics is dereferenced without a check, so it must not be null.
            if(patientDemographics.DateOfBirth == null)
            {
                result.Add(new MessageValidity(MessageValidityType.PatientMissingDateOfBirth, "This patient does not have a recorded date of birth, which is required to send a booking link. Please set the date of birth in the patient's record to send this link."));
            }

            return result;
        }

        public string GenerateMessage(OrganisationIdentity organisation, bool useExampleUrl)
        {
            // With no body nothing is sent, so the link, sign-off and organisation name are left
            // out as well.
            if (MessageBody.IsNullEmptyOrWhiteSpace())
            {
                return string.Empty;
            }

            var body = MessageBody;
            // The expiry stored on this instance goes into the link line, so changing
            // LinkExpiryInDays changes the generated text.
            var link = GenerateMessageLink(useExampleUrl, LinkExpiryInDays);
            var signoff = MessageSignOff;
            // A null organisation yields a null tail section.
            var tail = _GenerateMessageTail(organisation);

            var message = MessageRenderer.RenderSections(new string[]
            {
                body,
                link,
                signoff,
                tail
            });
            // TrimEnd with an empty character array removes trailing white space, for example a
            // blank tail or spacing after the sign-off.
            message = message.TrimEnd(new char[0]);

            return message;
        }

        /// <summary>
        /// Static so callers can build the link section without an instance; allowRespond is fixed
        /// to false for self-book links.
        /// </summary>
        public static string GenerateMessageLink(bool useExampleUrl, int linkExpiryInDays)
        {
            var link = PatientMessageBuilder.BuildSelfBookLinkLine(LinkLineGenerator.GenerateSelfBookLinkText(useExampleUrl), allowRespond: false, expiryInDays: linkExpiryInDays);
            return PatientMessageBuilder.GenerateLinkSectionWithNewlineSpacing(link);
        }

        /// <summary>
        /// For example, a greeting of "Hello" gives "Hello", a newline, then the quick-reply
        /// template sentence.
        /// </summary>
        public static string GenerateQuickReplyTemplateBody(string greeting) => greeting + '\n' + _defaultQuickReplyTemplateBody;

        public static string GenerateComposeTemplateBody(string greeting) => greeting + '\n' + _defaultComposeTemplateBody;

        /// <summary>
        /// Uses the organisation's name trimmed with TrimSafe.
        /// </summary>
        private static string _GenerateMessageTail(OrganisationIdentity organisation) => organisation == null ? null : organisation.Name.TrimSafe();

        /// <summary>
        /// Compares the user-editable link content; edit state and send times are left out.
        /// </summary>
        public bool AreSameContent(PatientAdviceSelfBookLink other)
            => other != null
                && MessageBody == other.MessageBody
                && MessageSignOff == other.MessageSignOff
                && IsTelephone == other.IsTelephone
                && SlotType == other.SlotType
                && SnomedConceptId == other.SnomedConceptId
                && TargetOdsCode == other.TargetOdsCode
                && LinkExpiryInDays == other.LinkExpiryInDays;
    }
}
