/*
 * Adds write operations to IReadRepository. Each one returns TRepo, the implementing repository
 * type itself, so calls can be chained on the returned repository.
 */
using System.Collections.Immutable;

namespace valviRel.Domain
{

    public interface IRepository<out TRepo, T, TKey> : IReadRepository<T, TKey> where TRepo : class, IRepository<TRepo, T, TKey> where T : class where TKey : System.IEquatable<TKey>
    {

        TRepo Add(T item);
        TRepo AddReplace(T item);

        TRepo Delete(T item);

        TRepo Delete(TKey key);
    }
}
