/*
 * Declares an asynchronous lookup that fetches one SNOMED medical code by concept id, wrapped in a
 * result.
 */
using System.Threading.Tasks;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Desktop.Shared.Interfaces
{
    public interface IWebSnomedCodeLoader
    {
        Task<WrappedResult<MedicalCode>> GetSnomedCodeByConceptId(string conceptId);
    }
}
