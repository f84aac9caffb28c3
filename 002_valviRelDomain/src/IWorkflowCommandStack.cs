namespace valviRel.Domain
{
    /// <summary>
    /// Undo and redo of the commands run on one workflow model.
    /// </summary>
    public interface IWorkflowCommandStack : IStateCommandStack<ICommandAction, IWorkflowModel>
    {
    }
}
