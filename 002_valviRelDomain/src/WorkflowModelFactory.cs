/*
 * Creates a workflow model with a new state that has no consultation registered yet, plus a
 * command stack bound to that model.
 */
namespace valviRel.Domain
{
    public class WorkflowModelFactory : IWorkflowModelFactory
    {
        public IWorkflowModel Create(ISessionKey sessionKey)
            => new WorkflowModel(sessionKey, new WorkflowState(), model => new WorkflowCommandStack(model));
    }
}
