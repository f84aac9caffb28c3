/*
 * A prescribed medication with its drug references, quantity, linked problems and issues, exposed
 * as a medical record item. Most members are fixed at construction. Status and Issues can be
 * changed afterwards through SetStatus and AddIssue, so an instance is not fully immutable.
 */
using System;
using System.Diagnostics;
using System.Collections.Immutable;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class Medication : IMedicalRecordItem
    {
        /// <summary>
        /// Arguments are stored as given, with no validation or derivation; for example, Expiry is
        /// not computed from Date and DurationDays.
        /// </summary>
        public Medication(
            Guid id,
            DateTime date,
            DateTime? lastIssue,
            DateTime? expiry,
            int? durationDays,
            PrescriptionType type,
            string dosage,
            double? quantity,
            UoM quantityUoM,
            string quantityFreeText,
            CodedTerm codedItem,
            ImmutableArray<Problem> problems,
            IDrug drug,
            IDrugPacket drugPacket,
            IBrandedDrugPacket brandedDrugPacket,
            ImmutableArray<Issue> issues,
            int? maxIssueCount,
            MedicationStatus status,
            int? issueCount
            )
        {
            Id = id;
            Date = date;
            Dosage = dosage;
            Quantity = quantity;
            QuantityUoM = quantityUoM;
            QuantityFreeText = quantityFreeText;
            CodedItem = codedItem;
            Problems = problems;
            LastIssue = lastIssue;
            Expiry = expiry;
            DurationDays = durationDays;
            Type = type;
            Drug = drug;
            DrugPacket = drugPacket;
            BrandedDrugPacket = brandedDrugPacket;
            Issues = issues;
            MaxIssueCount = maxIssueCount;
            Status = status;
            IssueCount = issueCount;
        }

        public Guid Id { get; }
        public DateTime Date { get; }
        public string Dosage { get; }
        public DateTime? LastIssue { get; }
        public DateTime? Expiry { get; }
        public int? DurationDays { get; }
        public PrescriptionType Type { get; }
        public CodedTerm CodedItem { get; }
        public double? Quantity { get; }
        public UoM QuantityUoM { get; }
        public string QuantityFreeText { get; }
        public int? MaxIssueCount { get; }
        public MedicationStatus Status { get; private set; }
        public int? IssueCount { get; }
        public IDrug Drug { get; }
        public IDrugPacket DrugPacket { get; }
        public IBrandedDrugPacket BrandedDrugPacket { get; }
        public ImmutableArray<Problem> Problems { get; }
        public ImmutableArray<Issue> Issues { get; private set; }

        /// <summary>
        /// Replaces Issues with a new array that has the issue appended at the end. IssueCount and
        /// LastIssue keep their constructor values. Issues must not be a default ImmutableArray,
        /// because Add on one throws.
        /// </summary>
        public void AddIssue(Issue issue)
        {
            Issues = Issues.Add(issue);
        }

        /// <summary>
        /// Overwrites Status with no check on the transition from the current value.
        /// </summary>
        public void SetStatus(MedicationStatus status)
        {
            Status = status;
        }

        CodedTerm IMedicalRecordItem.CodedTerm => CodedItem;
        /// <summary>
        /// The record-item date is Date, lifted to a nullable that is never null here.
        /// </summary>
        DateTime? IMedicalRecordItem.EventDate => Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Medication;

        /// <summary>
        /// Shows Type and the coded term's display; a null CodedItem leaves the second part empty.
        /// </summary>
        public string DebugDisplay => $"{Type} - {CodedItem?.DebugDisplay}";
    }
}
