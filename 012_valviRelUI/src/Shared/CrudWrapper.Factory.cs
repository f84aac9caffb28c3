/*
 * Builds a CrudWrapper<T> with T inferred from the arguments, passing the observable and the three
 * delegates straight to the constructor.
 */
using System;
using System.Collections.Generic;

namespace valviRel.UI.Shared
{
    public static class CrudWrapper
    {
        public static CrudWrapper<T> Create<T>(
            IObservable<IEnumerable<T>> observeAll,
            Func<T, bool> create,
            Func<T, bool> update,
            Func<T, bool> delete)
        {
            return new CrudWrapper<T>(observeAll, create, update, delete);
        }
    }
}
