/*
 * Manages the video-consult and self-book link parts of the patient advice held in consultation
 * state. Field edits go through shared update helpers: each call passes a command type, a
 * predicate that compares the stored field with the new value, and a builder that returns an
 * updated copy through a With method. Profanity checks pull the patient advice status,
 * demographics and user out of the state and pass the message parts to one shared check. Sends run
 * inside the workflow helper's one-way command, with a prepared failure result. Other methods copy
 * the self-book link back into the single scheduled message, build the text shown after a
 * successful send, and report whether the clinical system instances differ from those captured in
 * the session.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Serilog;
using SessionKey = valviRel.Domain.SessionKey;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using SelectedSchedule = valviRel.Domain.SelectedSchedule;
using PatientAdviceMessageDelivery = valviRel.Domain.PatientAdviceMessageDelivery;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
		/// <summary>
		/// The predicate reports whether the stored body differs from the new value. The builder
		/// stores a null body as an empty string, so the stored value is never null.
		/// </summary>
		public void UpdateVideoConsultTextMessageBody(SessionKey sessionKey, string messageBody)
        {
            _PerformPatientAdviceVideoConsultUpdate(sessionKey, ConsultationStateCommandType.UpdatePatientVideoConsultTextBody,
				cur => cur.MessageBody != messageBody,
				(_, existing) => existing.WithMessageBody(messageBody ?? string.Empty));
        }

		public void UpdateVideoConsultTextMessageSignoff(SessionKey sessionKey, string messageSignoff)
        {
            _PerformPatientAdviceVideoConsultUpdate(sessionKey, ConsultationStateCommandType.UpdatePatientVideoConsultTextSignoff,
				cur => cur.MessageSignoff != messageSignoff,
				(_, existing) => existing.WithMessageSignoff(messageSignoff ?? string.Empty));
        }

        /// <summary>
        /// Returns false when no state could be mapped. When there is no video consult, both
        /// message parts reach the check as null, along with the patient name used by the shared
        /// check.
        /// </summary>
        public bool DoesVideoConsultMessageContainProfaneLanguage(SessionKey sessionKey)
        {
	        var data = _PerformMapOnConsultationState(sessionKey, x =>
		        new
		        {
			        x.PatientAdviceStatus, x.PatientDemographics, x.SystemContext.User
		        });

	        if (data == null)
		        return false;

	        var link = data.PatientAdviceStatus?.AdviceVideoConsult;
	        return _DoMessagesContainProfaneLanguage(data.User, data.PatientDemographics, data.PatientAdviceStatus?.PatientName, new[] { link?.MessageBody, link?.MessageSignoff });
        }

		public void UpdateVideoConsultClinicianMobileNumber(SessionKey sessionKey, string clinicianMobileNumber)
        {
            _PerformPatientAdviceVideoConsultUpdate(sessionKey, ConsultationStateCommandType.UpdateClinicianMobileNumber,
				cur => cur.ClinicianMobileNumber != clinicianMobileNumber,
				(_, existing) => existing.WithClinicianMobileNumber(clinicianMobileNumber ?? string.Empty));
        }

        /// <summary>
        /// The flag is a plain bool, so unlike the text setters it needs no null-to-empty
        /// substitution.
        /// </summary>
        public void UpdateVideoConsultIsDesktopConsultation(SessionKey sessionKey, bool isDesktopConsultation)
        {
            _PerformPatientAdviceVideoConsultUpdate(sessionKey,
                ConsultationStateCommandType.UpdateIsDesktopConsultation,
                cur => cur.IsDesktopConsultation != isDesktopConsultation,
                (_, existing) => existing.WithIsDesktopConsultation(isDesktopConsultation));
        }

        public async Task<Result> SendVideoConsultMessage(
		    SessionKey sessionKey,
		    TicketIdentity ticketIdentity)
	    {
		    // Video consult codes are loaded before the one-way command starts, so the send runs
		    // after that load.
		    _LoadVideoConsultCodes(sessionKey);

			// This result is handed to the workflow helper for use when the send command fails.
			var failValue = _CreateFailSendMessageResult("Could not send Video Consult");
		    return await _workflowStateHelper.WithOneWayCommandAsync(
			    sessionKey,
			    oneWayChanges => SendVideoConsult(sessionKey, ticketIdentity, oneWayChanges),
			    failValue,
			    true);
	    }
	    
		public void UpdateSelfBookTextMessageBody(SessionKey sessionKey, string messageBody)
        {
            _PatientAdviceSelfBookLinkUpdate(sessionKey, ConsultationStateCommandType.UpdateSelfBookLinkTextBody,
				cur => (cur.MessageBody != messageBody),
				(_, existing) => existing.WithMessageBody(messageBody ?? string.Empty));
        }

        public void UpdateSelfBookTextMessageSignOff(SessionKey sessionKey, string messageSignOff)
        {
            _PatientAdviceSelfBookLinkUpdate(sessionKey, ConsultationStateCommandType.UpdateSelfBookLinkTextSignOff,
				cur => (cur.MessageSignOff != messageSignOff),
				(_, existing) => existing.WithMessageSignOff(messageSignOff ?? string.Empty));
        }

		public void UpdateSelfBookSchedule(SessionKey sessionKey, DateTime? sendTime, Entities.SelectedSchedule selectedSchedule)
		{
			// The entity schedule is mapped to the domain enum first, so the predicate compares
			// like with like.
			var domainShedule = _MapSelectedSchedule(selectedSchedule);
			
			_PatientAdviceSelfBookLinkUpdate(sessionKey,
				ConsultationStateCommandType.UpdateSelfBookSchedule,
				cur => cur.SelectedSchedule != domainShedule || cur.SendTime != sendTime,
				(_, existing) =>
				{
					// The period of the existing restriction (Item3) is kept and its window is
					// restarted at the new send time. With no existing restriction, Item3 is null
					// and the restriction becomes null.
					return existing.WithSchedule(sendTime, domainShedule, _GetAvailabilityRestriction(existing.AvailabilityRestriction?.Item3, sendTime));
				});
		}

        /// <summary>
        /// The predicate always returns true, so the builder always runs. The builder takes one of
        /// three routes. If there is not exactly one scheduled message, it builds a default
        /// send-now link. If there is one message with no template that has not been edited, it
        /// builds a default link that keeps the message's schedule. Otherwise it resets the
        /// existing link from that message.
        /// </summary>
        public void ActivateSelfBook(SessionKey sessionKey,
	        int linkExpiryInDays,
	        bool isTelephone,
	        string slotType,
	        bool? isSpecificClinicianPatientExperienceEnabled,
	        ImmutableArray<int>? clinicianGroupIds,
	        ImmutableArray<ImmutableArray<string>>? clinicianNames,
	        string targetOdsCode,
	        string targetOdsName,
	        TimeSpan availabilityPeriod
			)
        {
            _PatientAdviceSelfBookLinkUpdate(sessionKey, ConsultationStateCommandType.UpdateSelfBookLinkTextHeader,
				_ => true,
				(state, existing) =>
				{
					var messages = state.PatientAdviceStatus.AdviceMessages.ScheduledMessages;
					// This check also catches an empty list, not only several messages.
					if (messages.Length != 1)
					{
						Log.Warning("Attempted to attach self-book link with multiple messages");
						return PatientAdviceStatus.CreateComposeDefaultSelfBookLink(
								state.SystemContext,
								linkExpiryInDays,
								isTelephone,
								slotType,
								isSpecificClinicianPatientExperienceEnabled,
								clinicianGroupIds,
								clinicianNames,
								null,
								null,
								SelectedSchedule.Now, 
								targetOdsCode,
								targetOdsName,
								_GetAvailabilityRestriction(availabilityPeriod));

					}
					
					// Single cannot throw here, because the count was just checked to be one.
					var patientMessage = messages.Single();
					// Only custom and next-working-morning schedules carry over to the link. Any other
					// schedule becomes send-now with no send time.
					var isScheduled =
						patientMessage.SelectedSchedule == SelectedSchedule.Custom || patientMessage.SelectedSchedule == SelectedSchedule.NextWorkingMorning;
					var selectedSchedule = isScheduled ? patientMessage.SelectedSchedule : SelectedSchedule.Now;
					DateTime? sendTime = isScheduled ? patientMessage.SendTime : null;

					var hasMessageBeenEdited = HasMessageBeenEdited(sessionKey);
					if (state.PatientAdviceStatus.AdviceMessages.SelectedMessageTemplate == null && !hasMessageBeenEdited)
					{
						// In this branch the restriction window starts at the message's own
						// SendTime when it has one, even when the schedule fell back to Now and
						// sendTime is null.
						return PatientAdviceStatus.CreateComposeDefaultSelfBookLink(
								state.SystemContext,
								linkExpiryInDays,
								isTelephone,
								slotType,
								isSpecificClinicianPatientExperienceEnabled,
								clinicianGroupIds,
								clinicianNames,
								sendTime,
								patientMessage.SmartDelaySendTime,
								selectedSchedule,
								targetOdsCode,
								targetOdsName,
								_GetAvailabilityRestriction(availabilityPeriod, patientMessage.SendTime ?? sendTime));
					}
					
					var template = state.PatientAdviceStatus.AdviceMessages.SelectedMessageTemplate;
					// This is the first SNOMED code of the template. It is null when there is no
					// template or the template has no SNOMED code.
					var clinicalCode = template?.Codes.FirstOrDefault(x => x.CodeScheme == Scheme.SNOMED)?.Code;
					return existing.WithReset(
						patientMessage.Message.MessageBody, 
						patientMessage.Message.MessageSignoff,
						isTelephone,
						slotType,
						targetOdsCode,
						targetOdsName,
						clinicalCode,
						linkExpiryInDays,
						patientMessage.Message.MessageEditState,
						isSpecificClinicianPatientExperienceEnabled,
						clinicianGroupIds,
						clinicianNames,
						sendTime,
						patientMessage.SmartDelaySendTime,
						selectedSchedule,
						_GetAvailabilityRestriction(availabilityPeriod, patientMessage.SmartDelaySendTime ?? sendTime)
						);
				},
				false);
        }

        /// <summary>
        /// Returns null when no period is given. The window ends at the last millisecond of the day
        /// before the day on which start plus period falls. For example, a start at 10:00 on day D
        /// with a 3-day period gives 10:00 on D+3. Taking the date gives midnight of D+3, and
        /// subtracting 1 ms gives 23:59:59.999 on D+2.
        /// </summary>
        private (DateTime StartDateTime, DateTime EndDateTime, TimeSpan Period)? _GetAvailabilityRestriction(TimeSpan? period, DateTime? start = null)
        {
	        if (!period.HasValue)
		        return null;
	        
	        var startDateTime = start ?? _systemCalls.DateTimeNow;
            var endDateTime = startDateTime.Add(period.Value).Date.AddMilliseconds(-1);
            return (startDateTime, endDateTime, period.Value);
        }

        /// <summary>
        /// Copies the link's body, signoff, edit state, send time and schedule into the single
        /// scheduled message. The updated message then replaces the old one in a new array, the
        /// advice messages are rebuilt from that array, and the status is cloned with them. The
        /// state function returns false when there is not exactly one message.
        /// </summary>
        public void UpdateSinglePatientMessageFromSelfBook(SessionKey sessionKey)
        {
            _PerformOnConsultationState(sessionKey, ConsultationStateCommandType.UpdatePatientMessageFromSelfBook, 
                state =>
                {
                    if(state.PatientAdviceStatus.AdviceMessages.ScheduledMessages.Length != 1)
                    {
                        Log.Warning("Trying to update from Self-Book state, expected single message but was multiple");
                        return false;
                    }
                    
                    var patientMessage = state.PatientAdviceStatus.AdviceMessages.ScheduledMessages.Single();
                    var patientLink = state.PatientAdviceStatus.AdviceSelfBookLink;
                    
                    var updatedMessage = patientMessage
                        .WithMessageBody(patientLink.MessageBody)
                        .WithMessageSignoff(patientLink.MessageSignOff)
                        .WithMessageEditState(patientLink.MessageEditState)
                        .WithSendTime(patientLink.SendTime, patientLink.SelectedSchedule);
                    
                    // ImmutableArray.Replace returns a new array with the first element equal to
                    // the old message swapped for the updated one. The old message was taken from
                    // this array, so it is present.
                    var updatedMessages = state.PatientAdviceStatus.AdviceMessages.ScheduledMessages.Replace(patientMessage, updatedMessage);
                    var updatedPatientAdviceMessages = _CreateMessagesFromUpdate(state.PatientAdviceStatus.AdviceMessages, updatedMessages);
                    var updatedAdviceStatus = state.PatientAdviceStatus.CloneWithAdviceMessages(updatedPatientAdviceMessages);

                    return state.UpdatePatientAdviceStatus(updatedAdviceStatus);
                }, 
                true, Unit.Instance);
        }

        public bool DoesSelfBookMessageContainProfaneLanguage(SessionKey sessionKey)
        {
	        var data = _PerformMapOnConsultationState(sessionKey, x =>
		        new
		        {
			        x.PatientAdviceStatus, x.PatientDemographics, x.SystemContext.User
		        });

	        if (data == null)
		        return false;

	        var link = data.PatientAdviceStatus?.AdviceSelfBookLink;
	        // Unlike the video consult check, this one also includes the link's MessageTail.
	        return _DoMessagesContainProfaneLanguage(data.User, data.PatientDemographics, data.PatientAdviceStatus?.PatientName, new[] { link?.MessageBody, link?.MessageSignOff, link?.MessageTail });
        }

        public async Task<Result> SendSelfBookMessage(
				SessionKey sessionKey,
				TicketIdentity ticketIdentity,
				AnalyticPropertyValue.AppOrigin appOrigin,
				PatientThreadTicket patientThreadTicket)
	    {
			// This result is handed to the workflow helper for use when the booking link send
			// fails.
			var failValue = _CreateFailSendMessageResult("Could not send Solicited Appointment Booking Link");
		    return await _workflowStateHelper.WithOneWayCommandAsync(
			    sessionKey,
			    oneWayChanges => SendSelfBookLink(sessionKey, ticketIdentity, appOrigin, patientThreadTicket, oneWayChanges),
			    failValue,
			    true);
	    }

        /// <summary>
        /// Returns null when the state or its advice status is missing, when the latest successful
        /// action has no advice type, or when the type is None or not listed.
        /// </summary>
        public SummaryData GetSummaryText(SessionKey sessionKey)
        {
            SummaryData CreateSummaryDataiPhone(string text) => new SummaryData(text, "iphone.png");

            var state = _workflowStateHelper.GetConsultationState(sessionKey);
            var status = state?.PatientAdviceStatus;
            if (status == null)
            {
                Log.Warning($"Get Message Delay: PatientAdviceStatus was null. Consultation state set: { state != null }");
                return null;
            }

            var sentType = state.GetLatestActionSuccess()?.AdviceType;
            var patientName = status.PatientName;

            if (sentType.HasValue)
            {
                switch (sentType.Value)
                {
                    case AdviceType.None:
                        break;
                    case AdviceType.AdviceMessage:

                        var currentTime = _systemCalls.DateTimeNow;
                        // Only the first scheduled message decides whether a delay note is added.
                        // A send time at or before now gives no note.
                        var sendTime = status.AdviceMessages.ScheduledMessages.FirstOrDefault().SendTime;
                        var delayMessage = (sendTime.HasValue && sendTime.Value > currentTime)
                            ? _GetDelayMessageText(currentTime, sendTime.Value) 
                            : null;
                        
                        // Picks a random factory from the summary array. Each factory takes the
                        // channel word ("text" for SMS, "email" otherwise), the patient name and
                        // the optional delay text.
                        return _patientAdviceSummaryTitlesAndImages[_random.Next(0, _patientAdviceSummaryTitlesAndImages.Length)](
                            status.MessageDelivery == PatientAdviceMessageDelivery.Sms ? "text" : "email",
                            patientName,
                            delayMessage);
                            
                    case AdviceType.FloreyEnrolment:
                        var utilisedCondition = status.AdviceFlorey?.SelectedTemplate?.Condition;
                        if (utilisedCondition == null)
                        {
                            Log.Error("GetSummaryText: Sent Florey but could not find Template");
                            return null;
                        }

                        var conditionName = utilisedCondition.Name;
                        // The article depends on the first letter only. For example, "Asthma"
                        // gives "an" and "Diabetes" gives "a".
                        var indefiniteArticle =
                            "aeiou".IndexOf(char.ToLower(conditionName.First())) >= 0 ? "an" : "a";

                        return CreateSummaryDataiPhone($"{patientName} will be enrolled in {indefiniteArticle} {conditionName}");
                            
                    case AdviceType.VideoConsult:
                        return CreateSummaryDataiPhone($"Video link sent to {patientName}.\nPlease check your phone or the patient thread for your link!");

                    case AdviceType.BookingLink:
                        return CreateSummaryDataiPhone($"Booking request link send to {patientName}");
                            
                }
            }

            // Reached for AdviceType.None, for a null type, and for any type without its own case,
            // since None only breaks out of the switch.
            Log.Error("GetSummaryText: Unexpected sent type: {type}", sentType);
            return null;
        }

		/// <summary>
		/// The system type is detected before the state is read, so it is returned even when there
		/// is no state. If the enum cast gives no value, GetValueOrDefault falls back to the enum's
		/// default value.
		/// </summary>
		public (bool, PrincipalSystemType) GetPrincipalSystemInstanceChangeInfo(SessionKey sessionKey)
		{
			var systemType = _clinicalSystemProvider.DetectPrincipalSystemType().TryCastEnumDirect<PrincipalSystemType>().GetValueOrDefault();
			var state = _workflowStateHelper.GetConsultationState(sessionKey);

			if (state == null)
			{
				return (false, systemType);
			}

			var before = state.SystemContext.PrincipalSystemInstances;
			var after = _clinicalSystemProvider.GetPrincipalSystemInstances();
			// The instances captured in the session's system context are compared by id with the
			// ones detected now. Any difference sets the flag to true and is logged together with
			// both process lists.
			if (!before.AreSameInstanceIds(after))
			{
				Log.Information("Write to record: Different PrincipalSystem instance since SMS session started. {before} {after} {system}", before.Processes, after.Processes, systemType);
				return (true, systemType);
			}

			return (false, systemType);
		}
    }
}
