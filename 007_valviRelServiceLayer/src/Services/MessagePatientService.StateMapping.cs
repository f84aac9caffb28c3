/*
 * Converts domain patient-advice state into service-layer entities for the messaging screen. It
 * covers per-channel consent, the out-of-hours delay state, and the screen states for pathway
 * messages, Florey enrolment, video consult and booking links. Each state builder receives a
 * getButtonStatus callback along with the organisation, demographics and delivery mode, and reads
 * its length limits from _appSettings. _MapDelayState and _MapDelayResult each read
 * _systemCalls.DateTimeNow on their own, so two calls can compare against different instants.
 * Helpers also resolve medical code text asynchronously through _medicalCodeProvider, gather
 * overlapping Florey enrolments, and look up message templates with a fallback to
 * LocalMessageTemplate.NoTemplate.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Serilog;
using CommunicationConsent = valviRel.ServiceLayer.Entities.CommunicationConsent;
using DelayState = valviRel.ServiceLayer.Entities.DelayState;
using SelectedSchedule = valviRel.ServiceLayer.Entities.SelectedSchedule;
using PatientAdviceMessageDelivery = valviRel.Domain.PatientAdviceMessageDelivery;
using Assignee = valviRel.ServiceLayer.Entities.Assignee;

namespace valviRel.ServiceLayer.Services
{
	public partial class MessagePatientService : ServiceBase, IMessagePatientService
	{
		/// <summary>
		/// Builds one CommunicationConsent from the SMS and email domain consents, mapping each
		/// channel on its own so that one missing side does not affect the other.
		/// </summary>
		CommunicationConsent _MapConsent(Shared.MedicalRecord.CommunicationConsent? sms, Shared.MedicalRecord.CommunicationConsent? email)
		{
			// Filters the domain codes down to the latest ones for the channel and turns each into
			// a ConsentInfo. It drops entries that repeat the same message and consent flag, so
			// two codes that render to identical text show once.
			ImmutableArray<ConsentInfo> GenerateConsentInfos(Shared.MedicalRecord.CommunicationConsent? domainConsent, ConsentType type)
			{
				if (domainConsent == null)
				{
					return ImmutableArray<ConsentInfo>.Empty;
				}

				// Codes and HasConsented are only read after the null check above, because a null
				// domain consent yields an empty list.
				var consentCodes = domainConsent.Codes.FilterToLatestConsentMedicalCodes(type);

				var consentInfos = consentCodes.Select(_MapConsentInfo).DistinctByField(x => (x.Message, x.HasConsented));
				var immutableConsentInfos = consentInfos.ToImmutableArray();

				// The codes win whenever any exist. If there are none and HasConsented is unknown,
				// the empty array is returned. Only when there are no codes but a known flag is
				// one generic message made.
				if (immutableConsentInfos.Any() || !domainConsent.HasConsented.HasValue)
				{
					// Return the codes as we know something was given
					return immutableConsentInfos;
				}

				var hasConsented = domainConsent.HasConsented.Value;
				var description = type.GetDescription();
				// The generic message embeds the channel's GetDescription text. For example, no
				// codes with HasConsented false for SMS gives the opted-out sentence.
				var message = hasConsented ? $"This patient has consented to receiving {description} messages" : $"This patient has opted out of receiving {description} messages";

				return ImmutableArray.Create(new ConsentInfo(hasConsented, message));
			}

			// Translates the nullable load type into the entity's loaded status. An unexpected
			// enum value is logged and reported as IsNotAvailable instead of throwing.
			CommunicationConsent.ConsentLoadedStatus ToLoadedStatus(CommunicationConsentLoadType? type)
			{
				switch (type)
				{
					case null:
						return CommunicationConsent.ConsentLoadedStatus.IsNotLoaded;

					case CommunicationConsentLoadType.CouldNotLoad:
						return CommunicationConsent.ConsentLoadedStatus.IsAvailableButCouldNotLoad;

					case CommunicationConsentLoadType.Loaded:
						return CommunicationConsent.ConsentLoadedStatus.IsAvailableAndLoaded;

					default:
						Log.Warning("MessagePatientService: Serialization Issue: Do not expect {type}", type);
						return CommunicationConsent.ConsentLoadedStatus.IsNotAvailable;
				}
			}

			// A null consent short-circuits to ModeNotLoaded without calling GenerateConsentInfos
			// or ToLoadedStatus.
			CommunicationConsent.ModeConsent Map(Shared.MedicalRecord.CommunicationConsent? consent, ConsentType type) =>
				consent == null
					? CommunicationConsent.ModeConsent.ModeNotLoaded
					: new CommunicationConsent.ModeConsent(
						loadedStatus: ToLoadedStatus(consent.LoadType),
						codes: GenerateConsentInfos(consent, type)
					);

			return CommunicationConsent.FromBoth(
				sms: Map(sms, ConsentType.SMS),
				email: Map(email, ConsentType.Email)
			);
		}

		/// <summary>
		/// Only weekend and bank-holiday delays get hover text. OutOfHours deliberately maps to
		/// null just like no reason, and any enum value without a branch throws so it cannot pass
		/// silently.
		/// </summary>
		private static string? _GetDelayReasonHoverText(DelayReason? reason)
		{
			return reason switch
			{
				null => null,
				DelayReason.OutOfHours => null,
				DelayReason.Weekend => "Weekend delay",
				DelayReason.BankHoliday => "Bank holiday delay",
				_ => throw new ArgumentOutOfRangeException(nameof(reason), reason, "Ensure all enum values have a switch branch")
			};
		}

		/// <summary>
		/// Builds the delay checkbox state from one snapshot of the current time, so the tick, the
		/// checkbox text and the hover text all come from the same IsDelayingValid result.
		/// </summary>
		private valviRel.ServiceLayer.Entities.DelayState _MapDelayState(PatientAdviceStatus domain)
		{
			var comparisonTime = _systemCalls.DateTimeNow;

			// canBeDelayed below comes straight from the domain and is independent of this check,
			// so a message can be delayable while the box is unticked.
			var delayResult = domain.IsDelayingValid(comparisonTime);

			var isDelayChecked = delayResult.Success;

			// On success the result is asserted non-null and its DelayTime is formatted relative
			// to the same comparisonTime.
			var text = delayResult.Success
				? _GetDelayMessageCheckboxText(comparisonTime, delayResult.Result!.Value.DelayTime)
				: null;

			// The null-conditional lets a failed check with no result give null hover text instead
			// of throwing.
			var hoverText = _GetDelayReasonHoverText(delayResult.Result?.Reason);

			return new valviRel.ServiceLayer.Entities.DelayState(
				canBeDelayed: domain.CanDelayMessage,
				isDelayed: isDelayChecked,
				delayText: text,
				delayHoverText: hoverText
			);
		}

		/// <summary>
		/// Runs the same validity check as _MapDelayState and returns null on failure, so callers
		/// treat null as no out-of-hours delay.
		/// </summary>
		OutOfHoursDelayResult? _MapDelayResult(PatientAdviceStatus adviceStatus)
		{
			var delayResult = adviceStatus.IsDelayingValid(_systemCalls.DateTimeNow);

			if (!delayResult.Success)
			{
				return null;
			}

			return OutOfHoursDelayResult.CreateFromDomain(delayResult.Result!.Value);
		}

		/// <summary>
		/// Assembles the pathway message screen state. Message-level validation is also capped by
		/// _appSettings.MaxPathwayMessageCount, and the button status is requested for
		/// AdviceMessage with the "sms" key.
		/// </summary>
		private PatientMessagesState _MapPathwayState(
			Func<AdviceType, string, AdviceButtonStatus> getButtonStatus,
			OrganisationIdentity organisation,
			IPatientDemographics patientDemographics,
			PatientAdviceMessageDelivery delivery,
			PatientAdviceMessages messages,
			CommunicationConsent communicationConsent,
			ImmutableArray<string> messageCodeDescriptions,
			OutOfHoursDelayResult? outOfHoursDelayResult)
		{
			// A missing selected template stays null instead of being mapped.
			var selectedTemplate = messages.SelectedMessageTemplate == null
				? null
				: DomainMapper.ToTemplateEntities(messages.SelectedMessageTemplate);

			var validation = messages.GetValidation(organisation, patientDemographics, delivery, _appSettings.PatientAdviceMessageLength, _appSettings.MaxPathwayMessageCount);

			var pathway = getButtonStatus(AdviceType.AdviceMessage, "sms");

			var messageTail = messages.GenerateMessageTail(organisation);

			var scheduledMessages = _MapScheduledMessagesToAdviceMessages(organisation, patientDemographics, delivery, messages);
			var assignee = DomainMapper.ToEntities(messages.Assignee);

			return new valviRel.ServiceLayer.Entities.PatientMessagesState(
				pathway,
				validation,
				communicationConsent,
				selectedTemplate,
				scheduledMessages,
				messageTail,
				assignee,
				messageCodeDescriptions,
				outOfHoursDelayResult,
				organisation.Name
			);
		}

		private ImmutableArray<AdviceMessage> _MapScheduledMessagesToAdviceMessages(OrganisationIdentity organisation, IPatientDemographics patientDemographics, PatientAdviceMessageDelivery delivery, PatientAdviceMessages messages)
		{
			// Each message is shown with its own validation, header, links and tail, in sequence order.
			return messages.ScheduledMessages.ToImmutableArray((sm, i) =>
			{
				// Each scheduled message is validated on its own, without the pathway count limit
				// that _MapPathwayState applies to the whole set.
				var (link, allowPatientResponse, doNotReply, messageLinks, messageTail, validations) = _MapMessageDetails(organisation, patientDemographics, delivery, sm.Message);
				// The enumeration index i becomes the message's position, and attachments come
				// from the message's document tracker.
				return new AdviceMessage(sm.Id, validations, doNotReply, sm.Message.MessageBody, messageLinks, sm.Message.MessageSignoff, messageTail,
					sm.MessageTemplate?.Title, allowPatientResponse, sm.SendTime, sm.SmartDelaySendTime, i, link, _MapSelectedSchedule(sm.SelectedSchedule),
					sm.Message.DocumentTracker.Documents.ToImmutableArray(x => x.Attachment));
			});
		}

		/// <summary>
		/// Returns, in order, the info link, the response flag, the email do-not-reply footer, the
		/// generated links, the tail and the validations. Callers deconstruct by position, so the
		/// tuple order must not change.
		/// </summary>
		private (PatientInformationLink?, bool, string?, string?, string?, MessageValidations<MessageValidity>) _MapMessageDetails(OrganisationIdentity organisation, IPatientDemographics patientDemographics, PatientAdviceMessageDelivery delivery, PatientAdviceMessage message)
		{
			var patientAdviceLink = message.Link;
			var link = patientAdviceLink == null ? null : new PatientInformationLink(
				patientAdviceLink.Name,
				patientAdviceLink.Url);

			var allowPatientResponse = message.ShouldAllowPatientResponse;

			// Only email gets a footer. Email allowing a response uses _doNotReplyWithResponse,
			// email without one uses _doNotReply, and any other delivery gets null.
			var doNotReply = delivery == PatientAdviceMessageDelivery.Email && allowPatientResponse
				? _doNotReplyWithResponse
				: delivery == PatientAdviceMessageDelivery.Email
					? _doNotReply
					: null;

			var messageLinks = message.GenerateMessageLinks(true);
			var messageTail = message.GenerateMessageTail(organisation);

			var messageValidations = message.GetValidation(organisation, patientDemographics, delivery, _appSettings.PatientAdviceMessageLength);

			return (link, allowPatientResponse, doNotReply, messageLinks, messageTail, messageValidations);
		}

		/// <summary>
		/// Assembles the Florey enrolment screen state. The enrolment checks are appended after the
		/// questionnaire's own validation.
		/// </summary>
		private PatientFloreyState _MapFloreyState(
			Func<AdviceType, string, AdviceButtonStatus> getButtonStatus,
			OrganisationIdentity organisation,
			IPatientDemographics patientDemographics,
			PatientAdviceMessageDelivery delivery,
			PatientAdviceFlorey florey,
			DelayState delayState,
			CommunicationConsent communicationConsent,
			ImmutableArray<string> floreyCodeDescriptions,
			FloreyCanEnrolResult canEnrolResult,
			SelectedSchedule selectedSchedule)
		{
			var selectedTemplate = florey.SelectedTemplate == null
				? null
				: DomainMapper.ToEntities(florey.SelectedTemplate);

			var validation = florey.GetValidation(organisation, patientDemographics, delivery, _appSettings.PatientAdviceMessageLength);

			// The validation collection returned by GetValidation is mutated in place, so
			// enrolment problems appear after the content checks.
			foreach (var v in _GetFloreyEnrolmentValidation(canEnrolResult, florey))
			{
				validation.Add(v);
			}

			var template = getButtonStatus(AdviceType.FloreyEnrolment, "Florey Questionnaire");

			// Unlike pathway messages, a Florey sent by email always gets the with-response
			// footer, regardless of any per-message response setting.
			var doNotReply = delivery == PatientAdviceMessageDelivery.Email ? _doNotReplyWithResponse : null;

			var messageBody = florey.MessageBody;

			var messageSignoff = florey.MessageSignoff;

			var messageLinks = PatientAdviceFlorey.GenerateMessageLinks(false);
			var messageTail = PatientAdviceFlorey.GenerateMessageTail(organisation);

			// When the Florey can be sent multiple times, the passed-in delayState is replaced by
			// DelayState.Empty, and ScheduleTimes is passed alongside it.
			var scheduleState = florey.CanSendMultiple ? DelayState.Empty : delayState;

			// Only the user group id of the domain assignee is carried into the entity.
			var assignee = florey.Assignee == null
				? null
				: Assignee.FromUserGroup(florey.Assignee.UserGroupId);

			return new PatientFloreyState(
				template,
				validation,
				communicationConsent,
				selectedTemplate,
				doNotReply,
				messageBody,
				messageSignoff,
				messageLinks,
				messageTail,
				florey.CanSendMultiple,
				florey.ScheduleTimes,
				scheduleState,
				floreyCodeDescriptions,
				selectedSchedule,
				canEnrolResult,
				assignee
			);
		}

		/// <summary>
		/// Assembles the video consult screen state. Organisation and demographics come from
		/// systemContext, and validation is given the whole adviceStatus instead of the delivery
		/// mode.
		/// </summary>
		private PatientVideoConsultState _MapVideoConsultState(
			ISystemContext systemContext,
			PatientAdviceStatus adviceStatus,
			Func<AdviceType, string, AdviceButtonStatus> getButtonStatus,
			PatientAdviceVideoConsult videoConsult,
			PatientAdviceMessageDelivery delivery,
			CommunicationConsent communicationConsent)
		{
			var template = getButtonStatus(AdviceType.VideoConsult, "video");

			var validation = videoConsult.GetValidation(systemContext.Organisation, systemContext.Demographics, adviceStatus, _appSettings.PatientAdviceMessageLength);

			// Email always gets the plain do-not-reply footer here, with the invite footer passed
			// separately.
			var doNotReply = delivery == PatientAdviceMessageDelivery.Email ? _doNotReply : null;

			var footer = _emailVideoConsultInviteFooter;

			var messageTail = PatientAdviceVideoConsult.GenerateMessageTail(systemContext.Organisation);

			var messageLink = PatientAdviceVideoConsult.GenerateMessageLink(false);

			return new PatientVideoConsultState(
				template,
				validation,
				communicationConsent,
				videoConsult.IsDesktopConsultation,
				videoConsult.ClinicianMobileNumber,
				doNotReply,
				footer,
				videoConsult.MessageBody,
				messageLink,
				videoConsult.MessageSignoff,
				messageTail
			);
		}

		/// <summary>
		/// Assembles the booking link state. The link text is generated from LinkExpiryInDays, and
		/// validation reads organisation and demographics from systemContext.
		/// </summary>
		private PatientSelfBookState _MapBookingLinkState(
			ISystemContext systemContext,
			PatientAdviceStatus adviceStatus,
			Func<AdviceType, string, AdviceButtonStatus> getButtonStatus,
			PatientAdviceSelfBookLink bookingLink,
			PatientAdviceMessageDelivery delivery,
			CommunicationConsent communicationConsent,
			OrganisationIdentity organisation,
			IPatientDemographics patientDemographics)
		{
			var template = getButtonStatus(AdviceType.BookingLink, "booking link");

			var validation = bookingLink.GetValidation(systemContext.Organisation, systemContext.Demographics, delivery, _appSettings.PatientAdviceMessageLength);

			var messageLink = PatientAdviceSelfBookLink.GenerateMessageLink(false, bookingLink.LinkExpiryInDays);

			var messageBody = bookingLink.MessageBody;

			var messageSignoff = bookingLink.MessageSignOff;

			// An unknown IsTelephone is treated as false. The availability restriction pair is
			// copied into a ValueTuple only when present, otherwise it stays null.
			return new PatientSelfBookState(
				template,
				validation,
				communicationConsent,

				messageBody,
				messageLink,
				messageSignoff,
				bookingLink.MessageTail,

				bookingLink.IsTelephone ?? false,
				bookingLink.SlotType,

				bookingLink.LinkExpiryInDays,

				bookingLink.IsSpecificClinicianPatientExperienceEnabled,

				bookingLink.SendTime,
				bookingLink.SmartDelaySendTime,

				_MapSelectedSchedule(bookingLink.SelectedSchedule),

				bookingLink.TargetOdsName,
				bookingLink.ClinicianNames,
				bookingLink.AvailabilityRestriction == null ? null : new ValueTuple<DateTimeOffset, DateTimeOffset>(bookingLink.AvailabilityRestriction.Value.Item1, bookingLink.AvailabilityRestriction.Value.Item2)
			);
		}

		/// <summary>
		/// Collects existing enrolments that clash with each planned send time, falling back to the
		/// current local time when no schedule times are set. The accumulator only grows, so an
		/// enrolment clashing with two send times appears twice.
		/// </summary>
		private static ImmutableArray<EnrolmentSchedule> _GetSchedulingWarnings(
			PatientAdviceFlorey patientAdviceFlorey,
			ImmutableArray<EnrolmentSchedule> enrolmentSchedules,
			TimeSpan enrolmentLength)
		{
			var dates = patientAdviceFlorey.ScheduleTimes;

			return (dates.IsEmpty ? ImmutableArray.Create(DateTime.Now) : dates).Aggregate(ImmutableArray<EnrolmentSchedule>.Empty, (agg, send) =>
			{
				return _GetOverlappingSchedules(enrolmentSchedules, send, agg, enrolmentLength);
			});
		}

		/// <summary>
		/// Appends the matching enrolments to overlapping in the order of previouslyEnrolled and
		/// returns the extended array.
		/// </summary>
		private static ImmutableArray<EnrolmentSchedule> _GetOverlappingSchedules(
			ImmutableArray<EnrolmentSchedule> previouslyEnrolled,
			DateTime dateTime,
			ImmutableArray<EnrolmentSchedule> overlapping,
			TimeSpan enrolmentLength)
		{
			// An enrolment counts as overlapping if the send time falls inside it (inclusive at
			// both ends), or if the new enrolment's end (send plus enrolmentLength) falls after
			// its start while it ends after the send time. For example, with a send on the 1st and a 10
			// day length, an enrolment from the 5th to the 20th matches through the second test.
			return previouslyEnrolled.Where(enrolmentSchedule => enrolmentSchedule.StartDate <= dateTime && enrolmentSchedule.EndDate >= dateTime
			                                                     || (dateTime.Add(enrolmentLength) > enrolmentSchedule.StartDate && enrolmentSchedule.EndDate > dateTime))
				.Aggregate(overlapping, (current, enrolmentSchedule) => current.Add(enrolmentSchedule));
		}

		/// <summary>
		/// A null code array gives an empty result, and null entries are skipped. Each remaining
		/// code is resolved to display text by _GetCodeDisplayText.
		/// </summary>
		private async Task<ImmutableArray<string>> _GetCodeDescriptions(ImmutableArray<MedicalCodeIdentity>? codes)
		{
			if (codes == null)
			{
				return ImmutableArray<string>.Empty;
			}

			return await codes.Value.WhereNotNull().ToImmutableArrayAsync(_GetCodeDisplayText);
		}

		/// <summary>
		/// Uses the provider's term unless it is missing, blank or just repeats the code. For
		/// example, an empty term for SNOMED code X gives "Snomed CT Code - X".
		/// </summary>
		private async Task<string> _GetCodeDisplayText(MedicalCodeIdentity code)
		{
			var term = (await _medicalCodeProvider.GetMedicalCode(code))?.Term ?? string.Empty;

			return !term.IsNullEmptyOrWhiteSpace() && term != code.Code
				? term
				: _DescribeScheme(code.CodeScheme) + " - " + code.Code;
		}

		/// <summary>
		/// Any scheme not listed here throws instead of getting a generic label.
		/// </summary>
		private static string _DescribeScheme(Shared.MedicalRecord.Scheme scheme)
		{
			switch (scheme)
			{
				case Shared.MedicalRecord.Scheme.READV2:
					return "READ v2 Code";

				case Shared.MedicalRecord.Scheme.SNOMED:
					return "Snomed CT Code";

				case Shared.MedicalRecord.Scheme.ALTATEC:
					return "ALTATEC Code";

				case Shared.MedicalRecord.Scheme.OTHER:
					return "Other Code";

				case Shared.MedicalRecord.Scheme.CTV3:
					return "CTV3 Code";

				default:
					throw new ArgumentOutOfRangeException(nameof(scheme), scheme, null);
			}
		}

		/// <summary>
		/// Searches custom templates before the built-in ones, so a custom template sharing an id
		/// with a built-in one wins. An unknown id, such as a deleted custom template, is logged
		/// and resolves to NoTemplate instead of null.
		/// </summary>
		private IMessageTemplate _FindMessageTemplateOrNoTemplateHandlingCustomMessageTemplateDeletion(string id)
		{
			var messageTemplate =
				_messageTemplateService
					.GetCustomMessageTemplates()
					.AsEnumerable<IMessageTemplate>()
					.Concat(LocalMessageTemplate.All)
					.FirstOrDefault(x => x.Id == id);

			if (messageTemplate == null)
			{
				Log.Warning($"Could not find message template with id {id}.");
				return LocalMessageTemplate.NoTemplate;
			}

			return messageTemplate;
		}

		/// <summary>
		/// When the code has a date, it is appended in brackets as day-month-two-digit-year after
		/// the display text.
		/// </summary>
		ConsentInfo _MapConsentInfo(ConsentMedicalCode consentCode)
		{
			var displayText = _GetConsentCodeDisplayText(consentCode);
			var consentInfoText = consentCode.Date.HasValue ? $"{displayText} ({consentCode.Date:dd-MM-yy})" : displayText;

			return new ConsentInfo(consentCode.HasConsented, consentInfoText);
		}

		/// <summary>
		/// The replacement matches the lowercase phrase exactly as written. A blank term falls back
		/// to "Consent given" or "Consent declined" according to HasConsented.
		/// </summary>
		string _GetConsentCodeDisplayText(ConsentMedicalCode consentCode)
		{
			var term = consentCode.CodeTerm.Term;

			if (!term.IsNullEmptyOrWhiteSpace())
			{
				return term.Replace("short message service", "SMS");
			}

			var consentType = consentCode.HasConsented ? "given" : "declined";

			return "Consent " + consentType;
		}
	}
}
