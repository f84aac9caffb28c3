namespace valviRel.UI.Shared
{
    /// <summary>
    /// Both halves of a CrudWrapper: reading the items and writing them.
    /// </summary>
    public interface ICrudWrapper<T> : IReadCrudWrapper<T>, IWriteCrudWrapper<T>
    {
    }
}
