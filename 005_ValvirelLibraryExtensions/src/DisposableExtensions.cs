/*
 * Merges several disposables into one whose disposal disposes each non-null member in the order
 * given. Rx Disposable.Create ensures the combined dispose runs at most once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Disposables;

namespace Valvirel.Library.Extensions
{
    public static class DisposableExtensions
    {
        public static IDisposable Combine(this IDisposable disposable, IDisposable next, params IDisposable[] arrNex)
        {
            var lst = ImmutableList.Create(disposable, next).AddRange(arrNex);
            return Disposable.Create(() => lst.WhereNotNull().ForEach(x => x.Dispose()));
        }
        /// <summary>
        /// The sequence is materialised at Combine time, so a lazy source is enumerated only once.
        /// </summary>
        public static IDisposable Combine(this IEnumerable<IDisposable> disposables) => disposables.ToImmutableArray().Combine();
        public static IDisposable Combine(this ImmutableArray<IDisposable> disposables) => Disposable.Create(() => disposables.WhereNotNull().ForEach(x => x.Dispose()));
    }
}
