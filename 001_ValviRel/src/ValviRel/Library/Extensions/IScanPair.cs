/*
 * Read-only pair of consecutive values: the earlier one and the later one.
 */
namespace Valvirel.Library.Extensions
{
    public interface IScanPair<T>
    {
        T Previous { get; }
        T Next { get; }
    }
}
