/*
 * Joins the coded record, consent and demographics contracts and adds medications, issues, family
 * history, investigations and the usual GP, giving one full record.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.MedicalRecord
{
    public interface IMedicalRecord : ICodedRecord, IConsentRecord, IPatientDemographicsWithConsentRecord
    {
        ImmutableArray<Medication> Medications { get; }
        ImmutableArray<Issue> Issues { get; }
        ImmutableArray<FamilyHistory> FamilyHistory { get; }
        ImmutableArray<Investigation> Investigations { get; }
        Gp UsualGp { get; }
    }
}
