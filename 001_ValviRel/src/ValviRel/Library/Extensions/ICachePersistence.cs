/*
 * Declares loading and saving of a reference-type cache state; loading returns a WrappedResult.
 */
namespace Valvirel.Library.Extensions
{
    public interface ICachePersistence<T> where T : class
    {
        WrappedResult<T> LoadCacheState();

        void WriteCacheState(T state);
    }
}
