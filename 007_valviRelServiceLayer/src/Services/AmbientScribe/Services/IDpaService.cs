/*
 * Reports asynchronously whether the Dpa is signed for a nullable workspace id.
 */
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Services
{
    public interface IDpaService
    {
        ValueTask<bool> IsDpaSigned(int? workspaceId);
    }
}
