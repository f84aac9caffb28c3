/*
 * Models one message within a schedule: its title, body, source, delay, position and optional
 * attachments. CreateScheduledMessageTemplate validates input and returns a failed WrappedResult
 * rather than throwing, while EmptyTemplate builds a placeholder directly. GetInitialSendTime
 * turns the delay into a concrete send moment, and Render passes the body through MessageRenderer
 * with the local current time. Every instance, including copies from WithDifferentOrder, gets a
 * new random Id, so AreSameContent in practice holds only when an instance is compared with
 * itself.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class ScheduledMessageTemplate : MessageTemplateBase, IMessageTemplate
    {
        /// <summary>
        /// Skips the factory's checks, so it can hold an empty body. Its delay is the default
        /// schedule hour and it has no template id.
        /// </summary>
        public static ScheduledMessageTemplate EmptyTemplate(int order)
        {
            return new ScheduledMessageTemplate(
                title: "Message",
                string.Empty,
                MessageTemplateSource.ValviRel,
                SmartDelayConstants.ScheduleDefaultHour,
                order,
                allowReplyByDefault: false,
                null,
                ImmutableArray<TemplateAttachment>.Empty);
        }

        public static WrappedResult<ScheduledMessageTemplate> CreateScheduledMessageTemplate(
            string title,
            string body,
            MessageTemplateSource source,
            TimeSpan? delay,
            int? order,
            bool allowReplyByDefault = false,
            int? templateId = null,
            ImmutableArray<TemplateAttachment>? attachments = null
        )
        {
            // Only the three listed sources are accepted. Any other value fails with a message
            // naming it.
            if (source != MessageTemplateSource.User && source != MessageTemplateSource.Organisation &&
                source != MessageTemplateSource.ValviRel)
            {
                return WrappedResult.Fail<ScheduledMessageTemplate>($"Expected MessageTemplateSource one of User, Organisation or ValviRel but was {source}.");
            }

            if (title.IsNullEmptyOrWhiteSpace())
            {
                return WrappedResult.Fail<ScheduledMessageTemplate>($"Expected non-empty title.");
            }

            // Unlike the title, a whitespace-only body passes this check; only null or empty
            // fails.
            if (body.IsNullOrEmpty())
            {
                return WrappedResult.Fail<ScheduledMessageTemplate>("Expected non-empty body.");
            }

            if (order == null)
            {
                return WrappedResult.Fail<ScheduledMessageTemplate>("Expected non-null order");
            }

            // A missing delay becomes zero, which _CalculateSendTime treats as sending at the
            // default hour. Missing attachments become an empty array.
            return WrappedResult.Create(new ScheduledMessageTemplate(title, body, source, delay ?? TimeSpan.Zero,
                order.Value, allowReplyByDefault, templateId, attachments ?? ImmutableArray<TemplateAttachment>.Empty));
        }
        
        /// <summary>
        /// The Id is created per instance rather than passed in, so no two instances share one.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();
        public override ImmutableArray<MedicalCodeIdentity> Codes { get; } = ImmutableArray<MedicalCodeIdentity>.Empty;
        public MessageTemplatePath Path { get; } = MessageTemplatePath.Empty;


        private ScheduledMessageTemplate(
            string title,
            string body,
            MessageTemplateSource source,
            TimeSpan delay,
            int order,
            bool allowReplyByDefault,
            int? templateId,
            ImmutableArray<TemplateAttachment> attachments
        )
        {
            Title = title;
            Body = body;
            Source = source;
            Delay = delay;
            Order = order;
            AllowReplyByDefault = allowReplyByDefault;
            TemplateId = templateId;
            Attachments = attachments;
        }

        public override string Title { get; }
        public string Body { get; }
        public MessageTemplateSource Source { get; }
        public MessageTemplateType TemplateType => MessageTemplateType.SingleMessage;
        public bool AllowReplyByDefault { get; }

        protected override string TypeDescription => Source.GetDescription();
        public TimeSpan Delay { get; }
        public int Order { get; }

        public int? TemplateId { get; }

        public ImmutableArray<TemplateAttachment> Attachments { get; }

        public DateTime? GetInitialSendTime(
            DateTime now,
            DateTime outOfHoursDelayResult,
            int index
        )
        {
            return _CalculateSendTime(now, Delay, outOfHoursDelayResult, index);
        }

        /// <summary>
        /// Copies every field except Id, which is generated afresh.
        /// </summary>
        public ScheduledMessageTemplate WithDifferentOrder(int order) => new ScheduledMessageTemplate(Title, Body, Source, Delay, order, AllowReplyByDefault, TemplateId, Attachments);

        private static DateTime? _CalculateSendTime(
            DateTime now,
            TimeSpan messageDelay,
            DateTime outOfHoursDelayResult,
            int index
        )
        {
            // The first message (index 0) with a delay of at least one day counts its days from
            // today. Every other case also adds the days between today and the out-of-hours
            // result's date. For example, at Monday 10:00 with an out-of-hours result on Tuesday
            // and a delay of 2 days 9 hours, index 0 gives 2 and index 1 gives 2 + 1 = 3.
            int add = index == 0 && messageDelay.Days > 0
                ? messageDelay.Days
                : (int) (messageDelay.Days + (outOfHoursDelayResult.Date - now.Date).TotalDays);
            // A zero delay uses the default schedule hour; otherwise the delay's hours component
            // is used and its minutes are ignored. Continuing the example, index 0 is sent
            // Wednesday at 09:00.
            int s = messageDelay == TimeSpan.Zero
                ? SmartDelayConstants.ScheduleDefaultHour.Hours
                : messageDelay.Hours;
            var sendTime = now.Date.AddDays(add).AddHours(s);
            // A computed time not later than now yields null. For example, a zero delay at index
            // 0, with the out-of-hours date today and the default hour already passed, gives null.
            return sendTime > now ? sendTime.AsNullable() : (DateTime?)null;
        }

        public string Render(MessageTemplatePatient patient)
        {
            // The date token uses the machine's local clock, so the output depends on when and
            // where this runs.
            return MessageRenderer.RenderScheduledMessageTemplate(this, patient, DateTime.Now);
        }

        public bool AreSameContent(ScheduledMessageTemplate other)
        {
            // AllowReplyByDefault is not compared. Codes and path are compared even though this
            // class always leaves them empty.
            return other != null &&
                   Id == other.Id &&
                   Title == other.Title &&
                   Body == other.Body &&
                   _AreCodesSame(other.Codes) &&
                   Source == other.Source &&
                   Path.EqualsSafe(other.Path) &&
                   Delay == other.Delay &&
                   Order == other.Order &&
                   TemplateId == other.TemplateId && _AreTemplateAttachmentsSame(other.Attachments);
        }

        private bool _AreCodesSame(ImmutableArray<MedicalCodeIdentity> other)
        {
            return Codes.SequenceEqualsByFunction(other, ValueExtensions.EqualsSafe);
        }

        private bool _AreTemplateAttachmentsSame(ImmutableArray<TemplateAttachment> other)
        {
            return Attachments.SequenceEqualsByFunction(other, _IsTemplateAttachmentSame);
        }

        private bool _IsTemplateAttachmentSame(
            TemplateAttachment current,
            TemplateAttachment other
        )
        {
            // A null entry on the other side fails the match. Otherwise attachments match only
            // when id, file name and size are all equal.
            if (other == null)
            {
                return false;
            }

            if (current.Id == other.Id &&
                current.FileName == other.FileName &&
                current.FileSize == other.FileSize)
            {
                return true;
            }

            return false;
        }
    }
}
