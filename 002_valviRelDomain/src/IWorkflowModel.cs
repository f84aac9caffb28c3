namespace valviRel.Domain
{
    /// <summary>
    /// A session's workflow state with its command stack; the stack captures and applies the
    /// model's snapshots.
    /// </summary>
    public interface IWorkflowModel : IStateModel<IWorkflowState, IWorkflowCommandStack>, ICommandStackState
    {
    }
}
