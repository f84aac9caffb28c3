/*
 * Declares an observable stream of item collections and a method returning a CrudWrapper with
 * create, update and delete callbacks, each optional and defaulting to null.
 */
using System;
using valviRel.UI.MessagePatient.Compose;

namespace valviRel.UI.Shared
{
    public interface IReadCrudWrapper<T>
    {
        IObservable<System.Collections.Generic.IEnumerable<T>> GetObservable();
        CrudWrapper<T> WithActionWrap(Action<T, bool> createActionWrap = null, Action<T, bool> updateActionWrap = null, Action<T, bool> deleteActionWrap = null);
    }
}
