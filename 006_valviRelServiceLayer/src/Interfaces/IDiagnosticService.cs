/*
 * Sends diagnostic data and reports the outcome as a Result.
 */
using Valvirel.Library.Extensions;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IDiagnosticService
    {
        Task<Result> SendDiagnosticData();
    }
}
