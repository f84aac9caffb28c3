/*
 * Declares enabling record view, with the caller naming which of three sources triggered the
 * request.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IRecordViewService
    {
        Task<Result> EnableRecordView(RecordViewEnableSource source);
    }

    public enum RecordViewEnableSource
    {
        SolveLinGpOptInPrompt,
        AttachPatientRecordPrompt,
        DesktopWindow,
    }
}
