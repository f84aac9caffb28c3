/*
 * An investigation item with a numeric value, plus display term, free text and comments as
 * strings.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IMedicalRecordInvestigation : IMedicalRecordNumericItem
    {
        string DisplayTerm { get; }
        string FreeText { get; }
        string Comments { get; }
    }
}
