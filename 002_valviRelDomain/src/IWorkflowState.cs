/*
 * Combines the read, write and command-stack views of workflow state. It adds registering a
 * consultation state and marking the workflow finished.
 */
namespace valviRel.Domain
{
    public interface IWorkflowState : IReadWorkflowState, IWriteWorkflowState, ICommandStackState
    {
        IConsultationState ConsultationState { get; }

        bool RegisterConsultationState(IConsultationState state);

        void WorkflowStateFinished();
    }
}
