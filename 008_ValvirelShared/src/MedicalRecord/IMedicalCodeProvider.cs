/*
 * Resolves a MedicalCode asynchronously, either from a MedicalCodeIdentity or as the preferred
 * code for a CodedTerm.
 */
using System.Threading.Tasks;

namespace valviRel.Shared.MedicalRecord
{
    public interface IMedicalCodeProvider
    {
        Task<MedicalCode> GetMedicalCode(MedicalCodeIdentity identity);
        Task<MedicalCode> GetPreferableMedicalCode(CodedTerm term);
    }
}
