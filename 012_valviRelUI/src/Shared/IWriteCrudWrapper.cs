/*
 * Declares create, update and delete, each returning bool. T is contravariant, so a wrapper for a
 * base type can serve a derived one.
 */
namespace valviRel.UI.Shared
{
    public interface IWriteCrudWrapper<in T>
    {
        bool Create(T item);
        bool Update(T item);
        bool Delete(T item);
    }
}
