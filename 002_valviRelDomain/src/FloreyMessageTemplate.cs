/*
 * Models a Florey template: a message tied to one condition, whose coded term becomes the
 * template's only medical code, plus availability, scheduling and batch-send flags. Render builds
 * the same age-based greeting MessageRenderer uses and appends the body after a blank line. Unlike
 * custom templates, there is no fallback for an empty body. AreSameContent compares identity,
 * condition and codes, not title or body. Every value is set in the constructor and stays
 * read-only.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class FloreyMessageTemplate : MessageTemplateBase, IMessageTemplate
    {
        public enum FloreyAvailabilityState
        {
            None,
            FreeAvailable,
            PaywallAvailable,
            PaywallBlocked,
            FreeComingSoon,
            PaywallComingSoon,
            ValviRelPlusAvailable,
            ValviRelPlusBlocked,
            ValviRelPlusComingSoon
        }

        /// <summary>
        /// This array is never assigned anywhere else, so a Florey template always reports no
        /// attachments.
        /// </summary>
        public ImmutableArray<TemplateAttachment> Attachments { get; } = ImmutableArray<TemplateAttachment>.Empty;

        public class FloreyCondition : ICondition
        {
            public FloreyCondition(Guid id, string name, MedicalCodeIdentity codedTerm)
            {
                Id = id;
                Name = name;
                CodedTerm = codedTerm;
            }

            public Guid Id { get; }

            public string Name { get; }

            public MedicalCodeIdentity CodedTerm { get; }
        }

        public FloreyMessageTemplate(string title,
            string id,
            ICondition floreyCondition,
            FloreyAvailabilityState floreyAvailability,
            MessageTemplatePath path,
            bool canSchedule,
            string body,
            bool canSendFloreyInBatch,
            string supportArticleUrl,
            MessageTemplateSource floreySource,
            string defaultUserGroupId
        )
        {
            Title = title;
            Id = id;
            Condition = floreyCondition;
            FloreyAvailability = floreyAvailability;
            Path = path;
            // The canSchedule argument is stored as CanSendMultiple.
            CanSendMultiple = canSchedule;
            Body = body;
            CanSendFloreyInBatch = canSendFloreyInBatch;
            SupportArticleUrl = supportArticleUrl;
            Source = floreySource;
            DefaultUserGroupId = defaultUserGroupId;
        }

        public string Id { get; }

        public ICondition Condition { get; }

        public override string Title { get; }

        public FloreyAvailabilityState FloreyAvailability { get; }

        public override ImmutableArray<MedicalCodeIdentity> Codes
        {
            get
            {
                // Codes is rebuilt on each read. A null condition or a null coded term gives an
                // empty array; otherwise the result is a one-element array holding the term.
                var code = Condition?.CodedTerm;
                return code != null ? ImmutableArray.Create(code) : ImmutableArray<MedicalCodeIdentity>.Empty;
            }
        }

        public MessageTemplateSource Source { get; }
        public MessageTemplatePath Path { get; }
        /// <summary>
        /// The constructor never sets this property, so it always reads false.
        /// </summary>
        public bool AllowReplyByDefault { get; }
        public bool CanSendMultiple { get; }
        public string Body { get; }
        public bool CanSendFloreyInBatch { get; }
        public string SupportArticleUrl { get; }
        public string DefaultUserGroupId { get; }
        public MessageTemplateType TemplateType => MessageTemplateType.Florey;

        public string Render(MessageTemplatePatient patient)
        {
            // Trimming both sides of the join leaves exactly one blank line between greeting and
            // body. For example, greeting "Hi Sam," and body "  Take care" give "Hi Sam,\n\nTake
            // care". Placeholders are always rendered for missing names.
            return
                MessageRenderer
                    .RenderGreeting(patient.AgeInYears, patient.Title, patient.FirstName, patient.LastName, true)
                    .TrimEnd() +
                "\n\n" +
                Body.TrimStart();
        }

        public bool AreSameContent(FloreyMessageTemplate other)
        {
            // Condition ids are compared as nullable Guids, so two templates with no condition
            // match on that part. Code arrays are compared element by element with EqualsSafe.
            return other != null &&
                   Id == other.Id &&
                   Condition?.Id == other.Condition?.Id &&
                   Codes.SequenceEqualsByFunction(other.Codes, ValueExtensions.EqualsSafe);
        }

        protected override string TypeDescription => "Florey";
    }
}
