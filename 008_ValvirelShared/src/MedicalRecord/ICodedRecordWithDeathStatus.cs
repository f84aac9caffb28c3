/*
 * Adds a nullable IsDead to a coded record, which allows a third state besides true and false.
 */
namespace valviRel.Shared.MedicalRecord
{
    public interface ICodedRecordWithDeathStatus : ICodedRecord, IConsentRecord
    {
        bool? IsDead { get; }
    }
}
