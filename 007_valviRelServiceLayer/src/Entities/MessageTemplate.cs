/*
 * Represents a message template whose identity is its Id alone: Equals, GetHashCode, == and !=
 * compare Id and ignore title, source, path and flags. The operators go through object.Equals,
 * which handles nulls and then reaches the typed Equals through the override, which also requires
 * the same runtime type. MessageTemplateSourceAndTitleComparer sorts by the declaration order of
 * the Source enum. NoTemplate is a shared marker value built once from a domain value.
 */
using System;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Services;

namespace valviRel.ServiceLayer.Entities
{
    public class MessageTemplate : IEquatable<MessageTemplate>
    {
        public MessageTemplate(
            string id,
            string title,
            MessageTemplateSource source,
            MessageTemplatePath path,
            FloreyTemplate.FloreyAvailabilityState? availabilityState = null,
            bool hasSelfBookTemplateSnomed = false
        )
        {
            Id                   = id;
            Title                = title;
            Source               = source;
            Path                 = path;
            FloreyAvailabilityState = availabilityState;
            HasSelfBookTemplateSnomed = hasSelfBookTemplateSnomed;
        }

        public string Id { get; }
        public string Title { get; }

        public MessageTemplateSource Source { get; }
        public MessageTemplatePath Path { get; }
        public FloreyTemplate.FloreyAvailabilityState? FloreyAvailabilityState { get; }
        /// <summary>
        /// True for Florey, Pathway and ValviRel sources; CustomOrganisationFlorey is not counted
        /// as preset.
        /// </summary>
        public bool IsPresetTemplate => Source.IsOneOf(MessageTemplateSource.Florey, MessageTemplateSource.Pathway, MessageTemplateSource.ValviRel);
        public bool HasSelfBookTemplateSnomed { get; }

        /// <summary>
        /// The members' numeric order, from None (0) to FloreyTeam (8), is the order
        /// MessageTemplateSourceAndTitleComparer sorts by, so inserting or reordering members
        /// changes how templates sort. The AnalyticsName strings are separate names attached to
        /// each member.
        /// </summary>
        public enum MessageTemplateSource
        {
            [AnalyticsName("Unknown")]
            None,
            [AnalyticsName("UserTemplate")]
            User,
            [AnalyticsName("OrganisationTemplate")]
            Organisation,
            [AnalyticsName("ValvirelTemplate")]
            ValviRel,
            [AnalyticsName("Pathway")]
            Pathway,
            [AnalyticsName("Florey")]
            Florey,
            [AnalyticsName("CustomOrganisationFlorey")]
            CustomOrganisationFlorey,
            [AnalyticsName("ChildMessageTemplate")]
            ChildMessageTemplate,
            [AnalyticsName("FloreyTeam")]
            FloreyTeam
        }

        public bool Equals(MessageTemplate? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares Id only, ordinally; two templates with null Ids count as equal here.
            return string.Equals(Id, other.Id);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires an exact runtime-type match, so through this path a subclass instance never
            // equals a base-type instance with the same Id.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MessageTemplate)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only Id, matching Equals, and returns 0 for a null Id.
            return (Id == null) ? 0 : Id.GetHashCode();
        }

        public static bool operator ==(MessageTemplate? left, MessageTemplate? right)
        {
            // Resolves to the static object.Equals, which gives true for two nulls and false for
            // one null, and otherwise calls the Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(MessageTemplate? left, MessageTemplate? right)
        {
            return !Equals(left, right);
        }

        public static bool IsFloreyTemplate(MessageTemplateSource source)
        {
            return source.IsOneOf(MessageTemplateSource.Florey, MessageTemplateSource.CustomOrganisationFlorey);
        }
        
        /// <summary>
        /// Created once when the type is first initialised; comparisons against it use Id, not the
        /// reference.
        /// </summary>
        public static MessageTemplate NoTemplate { get; } = Domain.LocalMessageTemplate.NoTemplate.ToEntities();
    }
}
