/*
 * Immutable pair of a previous and a next value. Also includes a static helper so the type
 * argument can be inferred.
 */
namespace Valvirel.Library.Extensions
{
    public static class ScanPair
    {
        public static ScanPair<T> Create<T>(T previous, T next)
        {
            return new ScanPair<T>(previous, next);
        }
    }

    public class ScanPair<T> : IScanPair<T>
    {
        public ScanPair(T previous, T next)
        {
            Previous = previous;
            Next = next;
        }

        public T Previous { get; }
        public T Next { get; }
    }
}
