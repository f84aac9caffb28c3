/*
 * Holds one immutable snapshot of the patient advice being composed: the patient's name and
 * contact details, the delivery mode, whether delivery can be delayed, and one draft per workflow
 * (messages, Florey, video consult and self-book link). Static factories build the first snapshot
 * from an ISystemContext, and every later change goes through a CloneWith method that sends the
 * current values, with one replaced, back through _Create. The delay lookup given at creation is
 * carried into every clone, and IsDelayingValid calls it again for whatever time it is asked
 * about. Private helpers build the template patient from the demographics and choose the sign-off
 * text used by the drafts.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Attachments;

namespace valviRel.Domain
{
    /// <summary>
    /// Contains all the information in created from the Patient Advice Message control.
    /// </summary>
    public class PatientAdviceStatus
    {
        /// <summary>
        /// Kept so that IsDelayingValid can work out a delay for any time passed to it; each clone
        /// receives this same delegate.
        /// </summary>
        private readonly Func<DateTime, DelayResult?> _fnGetMessageDelayTime;

        /// <summary>
        /// Builds the starting state for a patient from the system context: SMS delivery, no active
        /// workflow, default video consult and self-book drafts, and an empty Florey draft.
        /// </summary>
        public static PatientAdviceStatus CreatePatientOnly(ISystemCalls systemCalls, ISystemContext systemContext, ISmartDelayService smartDelayService)
        {
            var floreyEnrolment = PatientAdviceFlorey.Empty;
            var videoConsult = _CreateDefaultVideoConsult(systemContext);
            // The lambda captures the service and the organisation's NationalCode, so later
            // IsDelayingValid calls query the service again with their own time instead of reusing
            // the result computed below.
            Func<DateTime, DelayResult?> getDelayTime = dt => smartDelayService.GetSmartDelay(systemContext.Organisation.NationalCode, dt);
            var calculateDelayTime = getDelayTime(systemCalls.DateTimeNow);
            // Despite its name, this value is passed in the canDelayMessage position. For example,
            // if the service returns null at the current time, CanDelayMessage is false for this
            // status and all its clones, and IsDelayingValid then fails with "Cannot delay".
            var communicationPreferencesCanBeSaved = calculateDelayTime.HasValue;

            // The SMS number and email are read twice: once as the current values and once as the
            // initial values. This lets the initial pair keep the context values after
            // CloneWithPatientChanges replaces the current ones.
            var result = _Create(getDelayTime, _GetPatientName(), _GetSMSNumber(), _GetEmailAddress(), PatientAdviceMessageDelivery.Sms,
                communicationPreferencesCanBeSaved, calculateDelayTime,
                PatientAdviceMessages.CreateNoneSelectedWithCustomTemplateMessage(systemContext, systemCalls.DateTimeNow, calculateDelayTime?.DelayTime),
                floreyEnrolment, videoConsult, _CreateDefaultSelfBookLink(systemContext), AdviceType.None, 
                _GetSMSNumber(), _GetEmailAddress(), isSendInProgress: false, systemContext.ClinicalSystemCanSaveToRecord);
            return result;


            // These local helpers may return null; the constructor turns null strings into empty
            // ones.
            string? _GetEmailAddress()
            {
                return systemContext.Demographics.Contact.GetEmailAddress();
            }

            string? _GetSMSNumber()
            {
                return systemContext.Demographics.Contact.GetMobilePhoneNumber();
            }

            string _GetPatientName()
            {
                return systemContext.Demographics.PatientName.CallingName;
            }
        }

        /// <summary>
        /// Builds the default self-book draft using the quick-reply body, a fixed "Thanks,"
        /// sign-off and the organisation name. It passes 2 in the position where the compose
        /// factory passes linkExpiryInDays, and uses the Now schedule.
        /// </summary>
        private static PatientAdviceSelfBookLink _CreateDefaultSelfBookLink(ISystemContext systemContext)
        {
            var documentGreeting = PatientAdviceSelfBookLink.GenerateQuickReplyTemplateBody(MessageRenderer.RenderGreetingForPatient(_GetPatient(systemContext)));
            var signOff = "Thanks,";

            return new PatientAdviceSelfBookLink(documentGreeting, signOff, systemContext.Organisation.Name, null, null, null, null, null, 2,
                MessageEditState.UnmodifiedByUser, null, null, null, null, null, SelectedSchedule.Now, null);
        }
            
        /// <summary>
        /// Differs from the default link in two ways: it uses the compose template body, and it
        /// passes every booking option the caller supplies straight to the constructor.
        /// </summary>
        public static PatientAdviceSelfBookLink CreateComposeDefaultSelfBookLink(ISystemContext systemContext,
            int linkExpiryInDays,
            bool isTelephone,
            string slotType,
            bool? isSpecificClinicianPatientExperienceEnabled,
            ImmutableArray<int>? clinicianGroupIds,
            ImmutableArray<ImmutableArray<string>>? clinicianNames,
            DateTime? sendTime,
            DateTime? smartDelaySendTime,
            SelectedSchedule selectedSchedule,
            string targetOdsCode,
            string targetOdsName,
            (DateTime startTime, DateTime endTime, TimeSpan durationMinutes)? availabilityRestriction)
        {
            var documentGreeting = PatientAdviceSelfBookLink.GenerateComposeTemplateBody(MessageRenderer.RenderGreetingForPatient(_GetPatient(systemContext))); 
            var signOff = "Thanks,";

            return new PatientAdviceSelfBookLink(documentGreeting, signOff, systemContext.Organisation.Name, isTelephone, slotType, targetOdsCode, targetOdsName, null, linkExpiryInDays,
                MessageEditState.UnmodifiedByUser, isSpecificClinicianPatientExperienceEnabled, clinicianGroupIds, clinicianNames, sendTime, smartDelaySendTime, selectedSchedule, availabilityRestriction);
        }

        /// <summary>
        /// The greeting is rendered from fixed text with the patient's details. Missing clinician
        /// preferences fall back to ClinicianPreferences.Default, and a null mobile number or
        /// greeting becomes an empty string.
        /// </summary>
        private static PatientAdviceVideoConsult _CreateDefaultVideoConsult(ISystemContext systemContext)
        {
            var (templatePatient, signOffString) = _GetPatientAndSignature(systemContext);
            
            var greetingString = MessageRenderer.RenderCustomTemplate("I'm ready to start our consultation via video. Please enable audio and video. Click the link below to join and wait for me to connect.\n", templatePatient);

            var clinicianPreferences = systemContext.ClinicianPreferences ?? ClinicianPreferences.Default;

            return new PatientAdviceVideoConsult(clinicianPreferences.UseDesktopVideoConsult, clinicianPreferences.DefaultClinicianMobileNumber ?? string.Empty, greetingString ?? string.Empty, signOffString);
        }

        /// <summary>
        /// With no template, the greeting is null and CanSendMultiple is false. A delay result
        /// gives one delivery option at its DelayTime and the NextWorkingMorning schedule. With no
        /// delay result, the options are empty and the schedule is Now.
        /// </summary>
        public static PatientAdviceFlorey CreatePatientAdviceFlorey(
            ISystemContext systemContext, 
            FloreyMessageTemplate template = null, 
            DelayResult? delayResult = null, 
            Assignee? assignee = null)
        {
            var (templatePatient, signOffString) = _GetPatientAndSignature(systemContext);
            var greetingString = template?.Render(templatePatient);
            var canSendMultiple = template?.CanSendMultiple ?? false;
            var selectedDeliveryTimeOptions = delayResult.HasValue 
                ? ImmutableArray.Create(delayResult.Value.DelayTime) 
                : ImmutableArray<DateTime>.Empty;

            var delaySetting = delayResult.HasValue ? SelectedSchedule.NextWorkingMorning : SelectedSchedule.Now;

            // With no assignee given, the Florey is assigned to no user and to the template's
            // DefaultUserGroupId, which is null when there is no template.
            return new PatientAdviceFlorey(greetingString, signOffString, template, canSendMultiple, selectedDeliveryTimeOptions, MessageEditState.UnmodifiedByUser, delaySetting, assignee ?? new Assignee(null, template?.DefaultUserGroupId));
        }

        /// <summary>
        /// Passing no template and no id gives the NoTemplate greeting, replies off and no
        /// attachments.
        /// </summary>
        public static PatientAdviceMessage CreatePatientAdviceMessageForPathwayScheduledMessage(ISystemContext systemContext)
        {
            return _CreatePatientAdviceMessage(systemContext, null, null);
        }
        /// <summary>
        /// Template attachments are loaded only when templateId is not null; otherwise the message
        /// has no documents even if the template has attachments.
        /// </summary>
        public static PatientAdviceMessage CreatePatientAdviceMessageFromTemplate(ISystemContext systemContext, IMessageTemplate template, int? templateId)
        {
            return _CreatePatientAdviceMessage(systemContext, template, templateId);
        }

        /// <summary>
        /// Creates a status with only patient details and empty drafts. messageDelayed goes into
        /// the canDelayMessage position, MessageDelayResult starts null, and smsNumber also becomes
        /// the initial SMS number.
        /// </summary>
        public static PatientAdviceStatus CreatePatientDetailsOnly(string patientName, string smsNumber, bool messageDelayed,
            Func<DateTime, DelayResult?> fnGetDelay = null, bool saveToRecordOnSend = true)
        {
            // With no delay function given, DelayResult.CreateOutOfHours is used, so
            // IsDelayingValid gets a value whenever that call returns one for the given time.
            return _Create(fnGetDelay ?? (dt => DelayResult.CreateOutOfHours(dt)), patientName, smsNumber, null, PatientAdviceMessageDelivery.Sms, messageDelayed, null,
                PatientAdviceMessages.Empty, PatientAdviceFlorey.Empty, PatientAdviceVideoConsult.Empty, PatientAdviceSelfBookLink.Empty, AdviceType.None, 
                smsNumber, null, isSendInProgress: false, saveToRecordOnSend);
        }

        /// <summary>
        /// The constructor is reached only through _Create, so every instance gets the same
        /// null-to-empty string handling and InstanceId rule.
        /// </summary>
        private PatientAdviceStatus(Func<DateTime, DelayResult?> fnGetMessageDelayTime,
            string patientName, string smsNumber, string? emailAddress, PatientAdviceMessageDelivery messageDelivery, bool canDelayMessage, DelayResult? messageDelayResult,
            PatientAdviceMessages adviceMessages, PatientAdviceFlorey adviceFlorey, PatientAdviceVideoConsult adviceVideoConsult,
            PatientAdviceSelfBookLink adviceSelfBookLink, Guid? instanceId,
            AdviceType activeWorkflow, string initialSmsNumber, string? initialEmailAddress,
            bool isSendInProgress,
            bool saveToRecordOnSend)
        {
            _fnGetMessageDelayTime = fnGetMessageDelayTime;
            PatientName = patientName ?? string.Empty;
            SMSNumber = smsNumber ?? string.Empty;
            InitialSMSNumber = initialSmsNumber ?? string.Empty;
            EmailAddress = emailAddress ?? string.Empty;
            InitialEmailAddress = initialEmailAddress ?? string.Empty;
            MessageDelivery = messageDelivery;
            CanDelayMessage = canDelayMessage;
            MessageDelayResult = messageDelayResult;
            AdviceMessages = adviceMessages;
            AdviceFlorey = adviceFlorey;
            AdviceVideoConsult = adviceVideoConsult;
            AdviceSelfBookLink = adviceSelfBookLink;
            // Callers that pass no id get a fresh Guid. Most CloneWith methods pass none, so their
            // clones get a new InstanceId; only the IsSendInProgress and SaveToRecordOnSend clones
            // keep it.
            InstanceId = instanceId ?? Guid.NewGuid();
            ActiveWorkflow = activeWorkflow;
            IsSendInProgress = isSendInProgress;
            SaveToRecordOnSend = saveToRecordOnSend;
        }

        public string PatientName { get; }
        public string InitialSMSNumber { get; }
        public string SMSNumber { get; }
        public string EmailAddress { get; }
        public string InitialEmailAddress { get; }
        public PatientAdviceMessageDelivery MessageDelivery { get; }
        public bool CanDelayMessage { get; }
        public DelayResult? MessageDelayResult { get; }
        public bool SaveToRecordOnSend { get; }
        public PatientAdviceMessages AdviceMessages { get; }
        public PatientAdviceFlorey AdviceFlorey { get; }
        public PatientAdviceVideoConsult AdviceVideoConsult { get; }
        public PatientAdviceSelfBookLink AdviceSelfBookLink { get; }
        public Guid InstanceId { get; }
        public AdviceType ActiveWorkflow { get; }
        public bool IsSendInProgress { get; }

        /// <summary>
        /// Checks in order: first the flag fixed at creation, then a fresh delay lookup for the
        /// given time. For example, with CanDelayMessage true and a lookup that returns null, the
        /// result fails with "No valid time"; otherwise it wraps the found delay.
        /// </summary>
        public WrappedResult<DelayResult?> IsDelayingValid(DateTime now)
        {
            if (!CanDelayMessage)
            {
                return WrappedResult.FailStruct<DelayResult>("Cannot delay", default(string));
            }

            var delayResult = _fnGetMessageDelayTime(now);
            if (!delayResult.HasValue)
            {
                return WrappedResult.FailStruct<DelayResult>("No valid time", default(string));
            }

            return WrappedResult.Create(delayResult.Value.AsNullable());
        }

        /// <summary>
        /// Replaces only the current name, SMS number and email; InitialSMSNumber and
        /// InitialEmailAddress are kept as they were at creation.
        /// </summary>
        public PatientAdviceStatus CloneWithPatientChanges(string patientName, string smsNumber, string emailAddress)
        {
            return _Create(_fnGetMessageDelayTime, patientName, smsNumber, emailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, ActiveWorkflow,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        public PatientAdviceStatus CloneWithMessageDeliveryMode(PatientAdviceMessageDelivery messageDelivery)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, messageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, ActiveWorkflow,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        /// <summary>
        /// Replacing a workflow draft also makes that workflow the ActiveWorkflow; the other
        /// CloneWithAdvice methods do the same for their own drafts and types.
        /// </summary>
        public PatientAdviceStatus CloneWithAdviceMessages(PatientAdviceMessages adviceMessages)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                adviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, AdviceType.AdviceMessage,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        public PatientAdviceStatus CloneWithAdviceFlorey(PatientAdviceFlorey adviceFlorey)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, adviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, AdviceType.FloreyEnrolment,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        public PatientAdviceStatus CloneWithAdviceVideoConsult(PatientAdviceVideoConsult adviceVideoConsult)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, adviceVideoConsult, AdviceSelfBookLink, AdviceType.VideoConsult,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        public PatientAdviceStatus CloneWithAdviceSelfBookLink(PatientAdviceSelfBookLink adviceSelfBookLink)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, adviceSelfBookLink, AdviceType.BookingLink,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        /// <summary>
        /// Switches the active workflow without touching any draft, so the drafts of the other
        /// workflows are kept.
        /// </summary>
        public PatientAdviceStatus CloneWithAdviceType(AdviceType adviceType)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, adviceType,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, SaveToRecordOnSend);
        }

        /// <summary>
        /// Unlike most clones, this one keeps the same InstanceId.
        /// </summary>
        public PatientAdviceStatus CloneWithIsSendInProgress(bool isSendInProgress)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, ActiveWorkflow,
                InitialSMSNumber, InitialEmailAddress, isSendInProgress, SaveToRecordOnSend, InstanceId);
        }

        public PatientAdviceStatus CloneWithSaveToRecordOnSend(bool saveToRecordOnSend)
        {
            return _Create(_fnGetMessageDelayTime, PatientName, SMSNumber, EmailAddress, MessageDelivery, CanDelayMessage, MessageDelayResult,
                AdviceMessages, AdviceFlorey, AdviceVideoConsult, AdviceSelfBookLink, ActiveWorkflow,
                InitialSMSNumber, InitialEmailAddress, IsSendInProgress, saveToRecordOnSend, InstanceId);
        }

        #region private static implementation

        /// <summary>
        /// The greeting comes from the template, or from LocalMessageTemplate.NoTemplate when there
        /// is none. Replies follow the template's AllowReplyByDefault and default to false.
        /// Attachments are mapped only when a template is present.
        /// </summary>
        private static PatientAdviceMessage _CreatePatientAdviceMessage(ISystemContext systemContext, IMessageTemplate? template, int? templateId)
        {
            var (templatePatient, signOffString) = _GetPatientAndSignature(systemContext);

            var documentGreeting = template?.Render(templatePatient) ?? LocalMessageTemplate.NoTemplate.Render(templatePatient);
            var allowReply = template?.AllowReplyByDefault ?? false;

            return new PatientAdviceMessage(documentGreeting, signOffString, null, template, allowReply, null, template == null ? 
                DocumentTracker.Empty : _MapTemplateAttachments(template.Attachments, templateId), MessageEditState.UnmodifiedByUser);
        }

        /// <summary>
        /// Each template attachment becomes a loaded Document with empty strings, pointing to its
        /// template by id. For example, two attachments with templateId 7 give a tracker holding
        /// two documents, both created from template 7.
        /// </summary>
        private static DocumentTracker _MapTemplateAttachments(ImmutableArray<TemplateAttachment> attachments, int? templateId)
        {
            if (templateId == null || attachments.IsEmpty)
            {
                return DocumentTracker.Empty;
            }
            
            var documents = attachments.ToImmutableArray(a =>
            {
                return new Document(string.Empty, string.Empty, Attachment.CreateFromTemplate(a.Id, templateId.Value,
                    a.FileName, a.FileSize));
            });
            return DocumentTracker.Empty.WithLoadedDocuments(documents);
        }

        /// <summary>
        /// Every factory and clone goes through this method. Its parameter order differs from the
        /// constructor's: instanceId comes last here and is optional, so a null value results in a
        /// new Guid.
        /// </summary>
        private static PatientAdviceStatus _Create(Func<DateTime, DelayResult?> fnGetMessageDelayTime,
            string patientName, string smsNumber, string? emailAddress, PatientAdviceMessageDelivery messageDelivery, bool canDelayMessage, DelayResult? delayResult,
            PatientAdviceMessages adviceMessages, PatientAdviceFlorey adviceFlorey, PatientAdviceVideoConsult adviceVideoConsult,
            PatientAdviceSelfBookLink adviceSolicitedAppointmentBookingLink,
            AdviceType adviceType, string initialSmsNumber, string? initialEmailAddress, 
            bool isSendInProgress,
            bool saveToRecordOnSend, 
            Guid? instanceId = null)
        {
            return new PatientAdviceStatus(fnGetMessageDelayTime,
                    patientName, smsNumber, emailAddress, messageDelivery, canDelayMessage, delayResult,
                    adviceMessages, adviceFlorey, adviceVideoConsult, adviceSolicitedAppointmentBookingLink, instanceId, 
                    adviceType, initialSmsNumber, initialEmailAddress, isSendInProgress, saveToRecordOnSend);
        }

        /// <summary>
        /// A signature that is null, empty or whitespace becomes "Thanks, " followed by the user's
        /// preferred name. Any other signature is used as it is.
        /// </summary>
        private static string _SignOffOrDefault(string patientAdviceSignature, UserIdentity user)
        {
            return patientAdviceSignature.IsNullEmptyOrWhiteSpace() ?
                $"Thanks, {user.GetPreferredName()}" :
                patientAdviceSignature;
        }

        //This method fetches the data required to populate the patient details and adviceSignature fields in the messages.
        //It is predicated on the value of IPatientDemographics in the systemContext.
        private static (MessageTemplatePatient, string) _GetPatientAndSignature(ISystemContext systemContext)
        {
            var patient = _GetPatient(systemContext);

            return (patient, _SignOffOrDefault(systemContext.PatientAdviceSignature, systemContext.User));
        }

        /// <summary>
        /// The age is given in whole years when a date of birth is present, and is null otherwise.
        /// The name parts come from the demographics PatientName.
        /// </summary>
        private static MessageTemplatePatient _GetPatient(ISystemContext systemContext)
        {
            var patientDemographics = systemContext.Demographics;
            var patientName = patientDemographics.PatientName;


            return new MessageTemplatePatient(patientDemographics.DateOfBirth?.GetAgeInYearsInt(), patientName.Title,
                patientName.CallingName, patientName.Surname);
        }

        #endregion
    }
}
