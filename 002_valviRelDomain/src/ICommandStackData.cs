namespace valviRel.Domain
{
    /// <summary>
    /// One whole-state snapshot held by the command stack; only the state that captured it can
    /// apply it again.
    /// </summary>
    public interface ICommandStackData
    {
    }
}
