/*
 * Rx helpers that turn a stream into pairs of (previous, next) values. Before pairing, each item
 * is mapped by a create function. The Changes variants then drop pairs that a predicate does not
 * mark as changed; the default predicate uses object equality.
 */
using System;
using System.Reactive.Linq;

namespace Valvirel.Library.Extensions
{
    public static class ObservableScanPair
    {
        public static IObservable<ScanPair<T>> ScanPairChanges<T>(
            this IObservable<T> observable,
            Func<ScanPair<T>, bool> fnHasChanged = null,
            T seed = default(T)
        )
        {
            return observable.ScanPairChanges(x => x, fnHasChanged, seed);
        }

        public static IObservable<ScanPair<TOut>> ScanPairChanges<TIn, TOut>(
             this IObservable<TIn> observable,
            Func<TIn, TOut> fnCreate,
            Func<ScanPair<TOut>, bool> fnHasChanged = null,
            TOut seed = default(TOut)
            )
        {
            // If no predicate is given, a pair passes only when Previous and Next are not equal
            // according to object.Equals.
            return observable.ScanPair(fnCreate, seed).Where(fnHasChanged ?? _HasChangedDefault);
        }

        public static IObservable<ScanPair<TOut>> ScanPair<TIn, TOut>(
            this IObservable<TIn> observable,
            Func<TIn, TOut> fnCreate,
            TOut seed = default(TOut)
        )
        {
            // The first pair uses the seed as Previous. For example, with seed 0 and inputs 1, 1,
            // 2, the pairs are (0,1), (1,1) and (1,2), and the default filter drops (1,1). If the
            // first input equals the seed, its pair is dropped as well.
            return observable.Scan(new ScanPair<TOut>(seed, seed), (agg, x) => new ScanPair<TOut>(agg.Next, fnCreate(x)));
        }

        private static bool _HasChangedDefault<T>(ScanPair<T> pair)
        {
            return !Equals(pair.Previous, pair.Next);
        }
    }
}
