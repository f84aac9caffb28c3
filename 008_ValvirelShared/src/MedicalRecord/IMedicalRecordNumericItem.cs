/*
 * Extends a record item with a NumericItem; IMedicalRecordInvestigation builds on this interface.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface IMedicalRecordNumericItem : IMedicalRecordItem
    {
        NumericItem NumericItem { get; }
    }
}
