/*
 * Read-only workflow state that exposes only the read view of the consultation state.
 */
namespace valviRel.Domain
{

    public interface IReadWorkflowState
    {

        IReadConsultationState ReadConsultationState {get;}
    }
}
