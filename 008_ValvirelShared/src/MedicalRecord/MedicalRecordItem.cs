/*
 * Immutable medical record entries: problems, investigations with nested result items, allergies,
 * family history and immunisations. Each exposes its coded term, event date and item type through
 * IMedicalRecordItem using explicit interface members, so code holding the interface sees one
 * shape. That shape is reachable only through the interface. EventDate is StartDate for Problem
 * and Date for every other type. Investigation and InvestigationItem implement
 * IMedicalRecordInvestigation, which must include IMedicalRecordItem for their explicit members to
 * compile.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class Problem : IMedicalRecordItem
    {
        /// <summary>
        /// The parent is another Problem, so problems can form a chain. The linked guid is optional
        /// and defaults to null.
        /// </summary>
        public Problem(Guid id, int? userId, CodedTerm codedTerm, Problem parent, Severity severity, DateTime? startDate, DateTime? endDate, TimeSpan? duration, ProblemStatus status, string freeText, Guid? linkedProblemGuid = null)
        {
            Id = id;
            UserId = userId;
            CodedTerm = codedTerm;
            Parent = parent;
            Severity = severity;
            StartDate = startDate;
            EndDate = endDate;
            Duration = duration;
            Status = status;
            FreeText = freeText;
            LinkedProblemGuid = linkedProblemGuid;
        }

        public Guid Id { get; }
        public Guid? LinkedProblemGuid { get; }
        public int? UserId { get; }
        public CodedTerm CodedTerm { get; }
        public Problem Parent { get; }
        public Severity Severity { get; }
        public DateTime? StartDate { get; }
        public DateTime? EndDate { get; }
        public TimeSpan? Duration { get; }
        public ProblemStatus Status { get; }
        public string FreeText { get; }

        /// <summary>
        /// Explicit implementation: this member is reachable only through an IMedicalRecordItem
        /// reference, beside the public property of the same name.
        /// </summary>
        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        /// <summary>
        /// A problem's event date is its start date. EndDate and Duration are not exposed through
        /// the interface.
        /// </summary>
        DateTime? IMedicalRecordItem.EventDate => StartDate;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Problem;

        public string DebugDisplay => $"{Status} - {CodedTerm?.DebugDisplay}({Severity})";
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class Investigation : IMedicalRecordInvestigation
    {
        public Investigation(DateTime? date, CodedTerm codedTerm, string displayTerm, NumericItem numericItem, ImmutableArray<InvestigationItem> results, DateTime? systemDate, string freeText, string comments)
        {
            Date = date;
            CodedTerm = codedTerm;
            DisplayTerm = displayTerm;
            NumericItem = numericItem;
            // The nested results, each with its own date, coded term and numeric value.
            Results = results;
            SystemDate = systemDate;
            FreeText = freeText;
            Comments = comments;
        }

        public DateTime? Date { get; }
        public CodedTerm CodedTerm { get; }
        public string DisplayTerm { get; }
        public NumericItem NumericItem { get; }
        public ImmutableArray<InvestigationItem> Results { get; }
        /// <summary>
        /// Kept apart from Date. Only Date feeds EventDate.
        /// </summary>
        public DateTime? SystemDate { get; }
        public string FreeText { get; }
        public string Comments { get; }

        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        DateTime? IMedicalRecordItem.EventDate => Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Investigation;

        public string DebugDisplay => $@"{Date:yyyy-MM-dd HH:mm} - {CodedTerm?.DebugDisplay}";
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class InvestigationItem : IMedicalRecordInvestigation
    {
        public InvestigationItem(DateTime? date, CodedTerm codedTerm, string displayTerm, NumericItem numericItem, string freeText, string comments)
        {
            Date = date;
            CodedTerm = codedTerm;
            DisplayTerm = displayTerm;
            NumericItem = numericItem;
            FreeText = freeText;
            Comments = comments;
        }

        public DateTime? Date { get; }
        public CodedTerm CodedTerm { get; }
        public string DisplayTerm { get; }
        public NumericItem NumericItem { get; }
        public string FreeText { get; }
        public string Comments { get; }


        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        DateTime? IMedicalRecordItem.EventDate => Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.InvestigationItem;

        /// <summary>
        /// Falls back to an empty string when there is no coded term.
        /// </summary>
        public string DebugDisplay => CodedTerm?.DebugDisplay ?? "";
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class Allergy : IMedicalRecordItem
    {
        public Allergy(DateTime? date, CodedTerm codedTerm, string displayTerm, string freeText, DateTime? endDate)
        {
            Date = date;
            CodedTerm = codedTerm;
            DisplayTerm = displayTerm;
            FreeText = freeText;
            EndDate = endDate;
        }
        public DateTime? Date { get; }
        public CodedTerm CodedTerm { get; }
        public string DisplayTerm { get; }
        public string FreeText { get; }
        /// <summary>
        /// The end date is not exposed through the interface. EventDate uses the start Date.
        /// </summary>
        public DateTime? EndDate { get; }

        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        DateTime? IMedicalRecordItem.EventDate => Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Allergy;

        public string DebugDisplay => CodedTerm?.DebugDisplay ?? "";
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class FamilyHistory : IMedicalRecordItem
    {
        /// <summary>
        /// Carries only a date and a coded term, with no display or free text.
        /// </summary>
        public FamilyHistory(DateTime? date, CodedTerm codedTerm)
        {
            Date = date;
            CodedTerm = codedTerm;
        }
        public DateTime? Date { get; }
        public CodedTerm CodedTerm { get; }

        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        DateTime? IMedicalRecordItem.EventDate => Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.FamilyHistory;

        public string DebugDisplay => CodedTerm?.DebugDisplay ?? "";
    }

    [DebuggerDisplay("{DebugDisplay}")]
    public class Immunisation : IMedicalRecordItem
    {
        public Immunisation(DateTime? date, CodedTerm codedTerm, string displayTerm)
        {
            Date = date;
            CodedTerm = codedTerm;
            DisplayTerm = displayTerm;
        }

        public DateTime? Date { get; }
        public CodedTerm CodedTerm { get; }
        public string DisplayTerm { get; }

        CodedTerm IMedicalRecordItem.CodedTerm => CodedTerm;
        /// <summary>
        /// Event date is the immunisation's Date.
        /// </summary>
        DateTime? IMedicalRecordItem.EventDate => this.Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Immunisation;

        public string DebugDisplay => CodedTerm?.DebugDisplay ?? "";
    }
}
