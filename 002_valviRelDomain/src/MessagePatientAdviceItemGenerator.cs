/*
 * Turns the advice that was sent successfully in a session into consultation items for the
 * patient's record. BuildAdviceItems picks one advice kind and a generator for that kind renders
 * its text. The delivery method then chooses a pair of items: SMS, NHS app or email. Each item
 * comes from a factory set up in the constructor, which fixes the item's id slot, coded term and
 * consultation date. The date is read from ISystemCalls once, at construction, but each decision
 * about whether a message is still scheduled reads the current time again.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public class MessagePatientAdviceItemGenerator : ISendAdviceItemGenerator
    {
        /// <summary>
        /// Captured once when the generator is created, so every item from this instance carries
        /// the same date even if it is built later.
        /// </summary>
        private readonly DateTime _consultationDate;
        private readonly Func<string, ConsultationItem> _fnCreateMobileItem;
        private readonly Func<string, ConsultationItem> _fnCreateSmsSentItem;
        private readonly Func<string, ConsultationItem> _fnCreateEmailItem;
        private readonly Func<string, ConsultationItem> _fnCreateEmailSentItem;
        private readonly Func<string, ConsultationItem> _fnCreateNhsAppItem;
        private readonly Func<string, ConsultationItem> _fnCreateNhsAppSentItem;
        private readonly ISystemCalls _systemCalls;

        public MessagePatientAdviceItemGenerator(ISystemCalls systemCalls) {
            _systemCalls = systemCalls;
            _consultationDate = systemCalls.DateTimeNow;

            // Each factory always passes the same index, 0 or 1, so an item's id depends only on
            // this instance's generator and the slot its factory uses. Within each output pair the
            // two items use different slots.
            var ids = new CachedGuidGenerator();
            // Records the recipient number, coded with the mobile-phone term.
            _fnCreateMobileItem = mobNum => _CreateItem(
                ids[0],
                ConsultationItemType.Comment,
                mobNum,
                CodedTerm.Single(PatientAdviceCodes.MobilePhoneSnomed));
            _fnCreateSmsSentItem = msg => _CreateItem(
                ids[1],
                ConsultationItemType.Comment,
                msg,
                CodedTerm.Single(PatientAdviceCodes.SmsSentToPatientSnomed));
            _fnCreateEmailSentItem = msg => _CreateItem(
                ids[0],
                ConsultationItemType.Comment,
                msg,
                CodedTerm.Single(PatientAdviceCodes.EmailSenttoPatientSnomed));
            // The email address line and both NHS app items carry no coded term.
            _fnCreateEmailItem = msg => _CreateItem(
                ids[1],
                ConsultationItemType.Comment,
                msg);
            _fnCreateNhsAppSentItem = msg => _CreateItem(
                ids[0],
                ConsultationItemType.Comment,
                msg);
            _fnCreateNhsAppItem = msg => _CreateItem(
                ids[1],
                ConsultationItemType.Comment,
                msg);
        }

        /// <summary>
        /// Checks the action set in a fixed order: advice message, Florey, video consult, booking
        /// link. It returns items for the first successful send only, and later kinds are ignored
        /// even if they were also sent. A null NhsAppMessages counts as not sent through the NHS
        /// app. When nothing was sent, the shared empty result is returned.
        /// </summary>
        public PatientAdviceItems BuildAdviceItems(
            ISystemContext systemContext,
            SentAdviceStateActionSet actionSet,
            PatientAdviceStatus adviceStatus) {
            var regularMessageResult = actionSet.TryGetSentSuccess(AdviceType.AdviceMessage);
            var floreyResult = actionSet.TryGetSentSuccess(AdviceType.FloreyEnrolment);
            var videoConsultResult = actionSet.TryGetSentSuccess(AdviceType.VideoConsult);
            var selfBookLinkResult = actionSet.TryGetSentSuccess(AdviceType.BookingLink);
            
            // This only logs. The advice message branch below still wins and the Florey result is
            // dropped.
            if (regularMessageResult != null && floreyResult != null) {
                Serilog.Log.Warning("Should not be able to send more than one of SMS/Pathway/Florey in same session.");
            }

            if (regularMessageResult != null) {
                var generatedConsultationItems = _GenerateMessagesItems(
                    systemContext.Organisation,
                    adviceStatus,
                    adviceStatus.AdviceMessages,
                    regularMessageResult.NhsAppMessages?.Any() ?? false);

                return new PatientAdviceItems(generatedConsultationItems);
            }

            if (floreyResult != null) {
                var generatedConsultationItems = _GenerateFloreyItems(
                    systemContext.Organisation,
                    adviceStatus,
                    adviceStatus.AdviceFlorey,
                    FloreySendSchedule.Create(adviceStatus),
                    floreyResult.NhsAppMessages?.Any() ?? false);

                return new PatientAdviceItems(generatedConsultationItems);
            }

            if (videoConsultResult != null) {
                var generatedConsultationItems = _GenerateVideoConsultItems(
                    systemContext.Organisation,
                    adviceStatus,
                    adviceStatus.AdviceVideoConsult,
                    videoConsultResult.NhsAppMessages?.Any() ?? false);
                
                return new PatientAdviceItems(generatedConsultationItems);
            }
            
            if (selfBookLinkResult != null) {
                var generatedConsultationItems = _GenerateSelfBookLinkItems(
                    systemContext.Organisation,
                    adviceStatus,
                    adviceStatus.AdviceSelfBookLink,
                    selfBookLinkResult.NhsAppMessages?.Any() ?? false);
                
                return new PatientAdviceItems(generatedConsultationItems);
            }

            return PatientAdviceItems.Empty;
        }

        private ImmutableArray<ConsultationItem> _GenerateMessagesItems(
            OrganisationIdentity organisation,
            PatientAdviceStatus adviceStatus,
            PatientAdviceMessages message,
            bool sentViaNhsApp) {
            // Each scheduled message is rendered on its own, and the results are separated by a
            // blank line.
            var generatedMessages = message.ScheduledMessages.Select(
                    scheduledMessage => _GenerateMessageTextForConsultation(organisation, scheduledMessage))
                .ToJoinedString("\n\n");

            // The leading newline starts the messages on the line below the item's label.
            var freeTextExtraMessage = "\n" + generatedMessages;
            // The NHS app flag only matters for SMS delivery; email always produces email items.
            // Any other delivery value throws ArgumentOutOfRangeException.
            switch (adviceStatus.MessageDelivery) {
                case PatientAdviceMessageDelivery.Sms:
                    return sentViaNhsApp ? _GenerateNhsAppConsultationItems(adviceStatus.SMSNumber, freeTextExtraMessage) : _GenerateSmsConsultationItems(adviceStatus.SMSNumber, freeTextExtraMessage);
                case PatientAdviceMessageDelivery.Email:
                    return _GenerateEmailConsultationItems(adviceStatus.EmailAddress, freeTextExtraMessage);
                default:
                    throw new ArgumentOutOfRangeException(nameof(adviceStatus.MessageDelivery), adviceStatus.MessageDelivery, null);
            }
        }

        /// <summary>
        /// Produces one message's record text from up to three sections. The first is the rendered
        /// message with runs of newlines collapsed. The second is an attachments line listing file
        /// names, when there are documents. The third is a scheduled-send line, when the send time
        /// is still ahead.
        /// </summary>
        private string _GenerateMessageTextForConsultation(OrganisationIdentity organisation, PatientAdviceMessages.ScheduledMessage message) {
            var messageRaw = message.Message.GenerateMessage(organisation, false);
            var messageText = _CollapseMultipleNewLines(messageRaw);

            var documents = message.Message.DocumentTracker.Documents;
            var documentsNames =  documents.Any()
                ? "Attachments: " + documents.ToCommaSeperated(d => d.FileName)
                : null;

            // A null SendTime makes the lifted comparison false, so such a message is treated as
            // already sent and gets no scheduled line.
            var notSentText = message.SendTime > _systemCalls.DateTimeNow
                ? "Scheduled to send on " + (message.SendTime?.ToUKDateTime())
                : null;

            return PatientMessageBuilder.RenderMessageSections(messageText, documentsNames, notSentText);
        }
        
        private ImmutableArray<ConsultationItem> _GenerateFloreyItems(
            OrganisationIdentity organisation,
            PatientAdviceStatus adviceStatus,
            PatientAdviceFlorey message,
            FloreySendSchedule sendSchedule,
            bool sentViaNhsApp) {
            // Florey passes the schedule's own text, so this calls the string overload rather than
            // the DateTime? one.
            return _GeneratedConsultationItemsForSingleMessage(
                message.GenerateMessage(organisation, false),
                adviceStatus,
                sendSchedule.GetWriteToRecordExtraText(_systemCalls),
                sentViaNhsApp);
        }

        private ImmutableArray<ConsultationItem> _GenerateVideoConsultItems(
            OrganisationIdentity organisation,
            PatientAdviceStatus adviceStatus,
            PatientAdviceVideoConsult message,
            bool sentViaNhsApp) {
            // The cast on null selects the DateTime? overload; an untyped null would match both
            // overloads and not compile. Video consults never get scheduled text.
            return _GeneratedConsultationItemsForSingleMessage(
                message.GenerateMessage(organisation, false),
                adviceStatus,
                (DateTime?) null,
                sentViaNhsApp);
        }
        
        private ImmutableArray<ConsultationItem> _GenerateSelfBookLinkItems(
            OrganisationIdentity organisation,
            PatientAdviceStatus adviceStatus,
            PatientAdviceSelfBookLink message,
            bool sentViaNhsApp) {
            // Only a send time still in the future is written as a schedule. A past or current
            // time leaves no extra text.
            var scheduleTime = message.SendTime > _systemCalls.DateTimeNow ? message.SendTime : (DateTime?) null;
            return _GeneratedConsultationItemsForSingleMessage(
                message.GenerateMessage(organisation, false),
                adviceStatus,
                scheduleTime,
                sentViaNhsApp);
        }
        
        /// <summary>
        /// Converts an optional send time into "Scheduled to send on ..." text and hands off to the
        /// string overload. When there is no value, there is no extra text.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GeneratedConsultationItemsForSingleMessage(
            string generatedMessage,
            PatientAdviceStatus adviceStatus,
            DateTime? overrideSendTime,
            bool sentViaNhsApp) {
            var extraText = overrideSendTime.HasValue
                ? DelayedMessageWriteToRecordHelper.GetScheduledSendWriteToRecordText(overrideSendTime.Value)
                : null;
            return _GeneratedConsultationItemsForSingleMessage(generatedMessage, adviceStatus, extraText, sentViaNhsApp);
        }

        private ImmutableArray<ConsultationItem> _GeneratedConsultationItemsForSingleMessage(
            string generatedMessage,
            PatientAdviceStatus adviceStatus,
            string extraText,
            bool sentViaNhsApp) {
            var generatedMessageFormatted = _CollapseMultipleNewLines(generatedMessage);
            // A multi-line message gets a leading newline so it starts under the label, while a
            // one-line message stays on the same line as the label.
            var generatedMessageWithSpacing = generatedMessageFormatted.Contains("\n")
                ? "\n" + generatedMessageFormatted
                : generatedMessageFormatted;

            // Extra text, when present, goes on its own final line; null and empty are both
            // skipped.
            var freeTextExtraMessage = !extraText.IsNullOrEmpty()
                ? generatedMessageWithSpacing + "\n" + extraText
                : generatedMessageWithSpacing;

            switch (adviceStatus.MessageDelivery) {
                case PatientAdviceMessageDelivery.Sms:
                    return sentViaNhsApp ? _GenerateNhsAppConsultationItems(adviceStatus.SMSNumber, freeTextExtraMessage) : _GenerateSmsConsultationItems(adviceStatus.SMSNumber, freeTextExtraMessage);
                case PatientAdviceMessageDelivery.Email:
                    return _GenerateEmailConsultationItems(adviceStatus.EmailAddress, freeTextExtraMessage);
                default:
                    throw new ArgumentOutOfRangeException(nameof(adviceStatus.MessageDelivery), adviceStatus.MessageDelivery, null);
            }
        }

        /// <summary>
        /// The pair is ordered recipient item, then message item. They are coded with the
        /// mobile-phone and SMS-sent terms.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GenerateSmsConsultationItems(string mobileNumber, string freeText) {
            var mobileItem = _fnCreateMobileItem(mobileNumber);
            var smsItem = _fnCreateSmsSentItem(freeText);
            return ImmutableArray.Create(mobileItem, smsItem);
        }

        /// <summary>
        /// The address item comes first, with an "Email sent to:" prefix and no coded term. The
        /// message item after it carries the email-sent term.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GenerateEmailConsultationItems(string emailAddress, string freeText) {
            var emailItem = _fnCreateEmailItem("Email sent to: " + emailAddress);
            var emailSentItem = _fnCreateEmailSentItem(freeText);
            return ImmutableArray.Create(emailItem, emailSentItem);
        }
        
        /// <summary>
        /// The recipient line is built inline but placed first, with the message second. Neither
        /// item is coded, unlike the SMS pair.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GenerateNhsAppConsultationItems(string mobileNumber, string freeText) {
            var sentItem = _fnCreateNhsAppSentItem(freeText);
            return ImmutableArray.Create(_fnCreateNhsAppItem($"Nhs app message sent to: {mobileNumber}"), sentItem);
        }


        /// <summary>
        /// Every item gets the instance's consultation date. The coded term defaults to none, and
        /// the fifth constructor argument is always null.
        /// </summary>
        private ConsultationItem _CreateItem(
            Guid id,
            ConsultationItemType type,
            string freeText,
            CodedTerm codedTerm = null) {
            return new ConsultationItem(
                id,
                type,
                freeText,
                codedTerm,
                null,
                date: _consultationDate);
        }

        /// <summary>
        /// Both text paths go through this method, so message text has its newlines collapsed the
        /// same way in each.
        /// </summary>
        private static string _CollapseMultipleNewLines(string smsMessage) {
            return RegexHelpers.CollapseMultipleNewLines(smsMessage);
        }
    }
}
