/*
 * Bundles an observable of the full item list with create, update and delete delegates, each of
 * which reports success as a bool. WithActionWrap derives a new wrapper whose operations also call
 * an observer with each item and its result.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace valviRel.UI.Shared
{
    public class CrudWrapper<T> : ICrudWrapper<T>, IReadCrudWrapper<T>, IWriteCrudWrapper<T>
    {
        /// <summary>
        /// The observable completes without emitting, and every operation returns false.
        /// </summary>
        public static CrudWrapper<T> Empty { get; } = new CrudWrapper<T>(Observable.Empty<IEnumerable<T>>(),
            _ => false, _ => false, _ => false);
        private readonly IObservable<IEnumerable<T>> _observeAll;
        private readonly Func<T, bool> _create;
        private readonly Func<T, bool> _update;
        private readonly Func<T, bool> _delete;

        public CrudWrapper(IObservable<IEnumerable<T>> observeAll, Func<T, bool> create, Func<T, bool> update,
            Func<T, bool> delete)
        {
            this._observeAll = observeAll;
            this._create = create;
            this._update = update;
            this._delete = delete;
        }

        public IObservable<IEnumerable<T>> GetObservable() => this._observeAll;

        public bool Create(T item) => this._create(item);

        public bool Update(T item) => this._update(item);

        public bool Delete(T item) => this._delete(item);

        /// <summary>
        /// Returns a new wrapper and leaves this one unchanged. A null wrap keeps the matching
        /// operation as it is.
        /// </summary>
        public CrudWrapper<T> WithActionWrap(
            Action<T, bool> createActionWrap = null,
            Action<T, bool> updateActionWrap = null,
            Action<T, bool> deleteActionWrap = null) =>
            new CrudWrapper<T>(this._observeAll, CrudWrapper<T>._CaptureActionAndWrap(this._create, createActionWrap),
                CrudWrapper<T>._CaptureActionAndWrap(this._update, updateActionWrap),
                CrudWrapper<T>._CaptureActionAndWrap(this._delete, deleteActionWrap));

        /// <summary>
        /// The wrap runs after the base operation and receives its result, which is returned
        /// unchanged. If the base operation throws, the wrap does not run.
        /// </summary>
        private static Func<T, bool> _CaptureActionAndWrap(Func<T, bool> baseAction, Action<T, bool> wrapAction)
        {
            if (wrapAction == null)
                return baseAction;
            return item =>
            {
                bool flag = baseAction(item);
                wrapAction(item, flag);
                return flag;
            };
        }
    }
}
