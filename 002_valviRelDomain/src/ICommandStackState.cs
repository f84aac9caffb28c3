/*
 * Snapshot contract the command stack relies on: capture the current data, then later apply it
 * back.
 */
namespace valviRel.Domain
{
    public interface ICommandStackState
    {
        void ApplyStateData(ICommandStackData data);
        ICommandStackData CaptureStateData();
    }
}
