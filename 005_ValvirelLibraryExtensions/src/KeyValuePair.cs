/*
 * Lets a KeyValuePair be built with its type arguments inferred from the key and value.
 */
using System.Collections.Generic;

namespace Valvirel.Library.Extensions
{
    public static class KeyValuePair
    {
        public static KeyValuePair<TKey, TValue> Create<TKey, TValue>(TKey key, TValue value)
            => new KeyValuePair<TKey, TValue>(key, value);
    }
}
