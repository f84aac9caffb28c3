/*
 * Cache contract: GetOrAdd takes a key and a factory fnCreate that receives it; Items enumerates
 * values.
 */
namespace Valvirel.Library.Extensions;

public interface ICache<TKey, TValue>
{
	TValue GetOrAdd(TKey key, Func<TKey, TValue> fnCreate);
	IEnumerable<TValue> Items { get; }
}
