/*
 * Models the items recorded in a consultation and decides whether two versions of an item differ
 * in definition. ConsultationItem builds its FreeText from a label and a value. AttachmentItem and
 * ProblemItem widen the change check with their own fields and report a change whenever the other
 * item is of a different type. ProblemItem is created only through a factory that builds an active
 * Problem with a fixed 28-day duration, and it reads its coded term from that Problem. NumericItem
 * has value equality over its value, units, operator and range.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class ConsultationItem
    {
        public string DebugDisplay => $"{Type} - {CodedTerm?.DebugDisplay}, {FreeText}";

        public ConsultationItem(
            Guid id,
            ConsultationItemType type,
            string textValue,
            CodedTerm codedTerm,
            NumericItem numericItem = null, 
            DateTime? date = null, 
            string textLabel = null,
            string freeText = null
            
        )
        {
            Id = id;
            Type = type;

            // The freeText argument is used only when the combined text is null. Because any
            // non-null value yields non-null text, that needs textValue to be null. An empty
            // textValue stays as it is and hides freeText.
            FreeText = _CombineTextLabelAndValue(textLabel, textValue) ?? freeText;

            TextValue = textValue;
            TextLabel = textLabel;
            CodedTerm = codedTerm;
            NumericItem = numericItem;
            Date = date;
        }

        public Guid Id { get; }
        public ConsultationItemType Type { get; }
        public string FreeText { get; }
        public string TextLabel { get; }
        public string TextValue { get; }
        public virtual CodedTerm CodedTerm { get; }

        public NumericItem NumericItem { get; }
        public DateTime? Date { get; }

        /// <summary>
        /// Only Id, Type, coded term and numeric item count. FreeText, label, value and Date can
        /// differ without a change being reported. The other item must not be null, because
        /// other.Id is read directly.
        /// </summary>
        public virtual bool AnyDefinitionChanged(ConsultationItem other)
        {
            // CodedTerm is virtual, so for a ProblemItem this compares the terms of the two
            // Problems.
            return Id != other.Id ||
                   Type != other.Type ||
                   !CodedTerm.EqualsSafe(other.CodedTerm) ||
                   !NumericItem.EqualsSafe(other.NumericItem);
        }

        /// <summary>
        /// For example, label "BP" and value "120/80" give "BP: 120/80". A blank label gives just
        /// "120/80", and a blank value is returned unchanged, without the label.
        /// </summary>
        private static string _CombineTextLabelAndValue(string label, string value)
        {
            if (value.IsNullEmptyOrWhiteSpace()) return value;
            if (label.IsNullEmptyOrWhiteSpace()) return value;
            return label + ": " + value;
        }
    }

    /// <summary>
    /// Always of type Additional with no coded term. A change also covers title, file name, URL and
    /// content, but not ValvirelId.
    /// </summary>
    public class AttachmentItem : ConsultationItem
    {
        public AttachmentItem(
            Guid id, 
            string valvirelId,
            string title,
            string textValue, 
            Uri url, 
            string fileName,
            byte[] content
        ) : base(id, ConsultationItemType.Additional, textValue, null)
        {
            ValvirelId = valvirelId;
            Url = url;
            FileName = fileName;
            Title = title;
            Content = content;
        }

        public string Title { get; }
        public string ValvirelId { get; }
        public Uri Url { get; }
        public string FileName { get; }
        public byte[] Content { get; }

        public override bool AnyDefinitionChanged(ConsultationItem other)
        {
            // Comparing against an item that is not an attachment always counts as a change.
            if (!(other is AttachmentItem otherAttachment)) return true;
            return base.AnyDefinitionChanged(other) ||
                   Title != otherAttachment.Title ||
                   FileName != otherAttachment.FileName ||
                   Url != otherAttachment.Url ||
                   !StructuralComparisons.StructuralEqualityComparer.Equals(Content, otherAttachment.Content);
        }
    }

    public class ProblemItem : ConsultationItem
    {
        /// <summary>
        /// The Problem reuses the item's id, and the item date becomes its start date. The problem
        /// has no parent, no end date and no free text, status Active, and a duration of 28 days.
        /// </summary>
        public static ProblemItem WithDefaultProblem(
            Guid id,
            Severity severity,
            int? userId,
            string textValue, 
            CodedTerm codedTerm,
            DateTime? date = null,
            bool isReview = false,
            NumericItem numericItem = null,
            string textLabel = null,
            Guid? linkedProblemGuid = null
            )
        {
            int reviewPeriodInDays = 28;
            var reviewPeriod = TimeSpan.FromDays(reviewPeriodInDays);

            var problem = new Problem(
                id,
                userId,
                codedTerm: codedTerm,
                parent: null,
                severity: severity,
                startDate: date,
                endDate: null,
                duration: reviewPeriod,
                status: ProblemStatus.Active,
                freeText: null,
                linkedProblemGuid: linkedProblemGuid
            );

            return new ProblemItem(id, textValue, textLabel, problem, date: date, isReview: isReview, numericItem: numericItem);
        }

        private ProblemItem(
            Guid id,
            string textValue,
            string textLabel,
            Problem problem,
            DateTime? date = null,
            bool isReview = false,
            NumericItem numericItem = null)
            : base(id, ConsultationItemType.Problem, textValue, null, numericItem: numericItem, date: date, textLabel: textLabel)
        {
            IsReview = isReview;

            Problem = problem;
        }

        public bool IsReview { get; }
        public Problem Problem { get; }
        /// <summary>
        /// Overrides the null term passed to the base constructor, so the base change check sees
        /// the Problem's term.
        /// </summary>
        public override CodedTerm CodedTerm => this.Problem.CodedTerm;

        public override bool AnyDefinitionChanged(ConsultationItem other)
        {
            // Comparing against an item that is not a problem item always counts as a change.
            if (!(other is ProblemItem otherProblem)) return true;
            return base.AnyDefinitionChanged(other) ||
                   Problem != otherProblem.Problem;
        }
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class NumericItem : IEquatable<NumericItem>
    {
        public string DebugDisplay => $"{NumericOperator}{Value} ({Units?.Symbol})";
        /// <summary>
        /// All five fields must match. double.Equals treats NaN as equal to NaN, and Units and the
        /// operator go through object.Equals.
        /// </summary>
        public bool Equals(NumericItem other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Value.Equals(other.Value) && Equals(Units, other.Units) &&
                   Equals(NumericOperator, other.NumericOperator) && NumericMaximum.Equals(other.NumericMaximum) &&
                   NumericMinimum.Equals(other.NumericMinimum);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires exactly the same runtime type, so a subclass instance never equals a plain
            // NumericItem.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((NumericItem) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, keeping equal items at equal
            // hashes.
            return (Value, Units, NumericOperator, NumericMaximum, NumericMinimum).GetHashCode();
        }

        public static bool operator ==(NumericItem left, NumericItem right)
        {
            // The static object.Equals handles nulls first: two nulls are equal, and one null is
            // unequal.
            return Equals(left, right);
        }

        public static bool operator !=(NumericItem left, NumericItem right)
        {
            return !Equals(left, right);
        }

        public NumericItem(double value, UoM units, string numericOperator = null, double? numericMinimum = null, double? numericMaximum = null)
        {
            Value = value;
            Units = units;
            NumericMinimum = numericMinimum;
            NumericMaximum = numericMaximum;
            NumericOperator = numericOperator;
        }

        public double Value { get; }
        public UoM Units { get; }
        public string NumericOperator { get; }
        public double? NumericMinimum { get; }
        public double? NumericMaximum { get; }
    }
}
