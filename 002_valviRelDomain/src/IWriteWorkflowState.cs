/*
 * Write-side workflow state that exposes only the write view of the consultation state.
 */
namespace valviRel.Domain
{

    public interface IWriteWorkflowState
    {
        IWriteConsultationState WriteConsultationState {get;}
    }
}
