/*
 * Command stack that takes its snapshots from the workflow model and uses ICommandAction as the
 * command type.
 */
namespace valviRel.Domain
{
    public class WorkflowCommandStack : CommandStack<ICommandAction, IWorkflowModel>, IWorkflowCommandStack
    {
        public WorkflowCommandStack(IWorkflowModel model) : base(model)
        {
        }
    }
}
