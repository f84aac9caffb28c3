namespace valviRel.Domain
{
    /// <summary>
    /// The whole consultation state: read, write and one-way updates, with snapshots for the
    /// command stack.
    /// </summary>
    public interface IConsultationState : IWriteConsultationState, IOneWayUpdateConsultationState, ICommandStackState
    {
    }
}
