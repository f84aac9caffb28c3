/*
 * Keeps one model per session key in a concurrent dictionary, creating it on first request and
 * disposing it when its key is cleared. Lookups for a model's state, command stack, edit
 * observable or edit blocker all pass through _GetByKey, which returns null for a null or unknown
 * key and logs the miss. Each model is wrapped in RepositoryKeyState, which also holds a per-type
 * cache of disposables for that key; disposing the wrapper disposes the model and then every
 * cached item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using Serilog;

// ReSharper disable NotResolvedInText

namespace valviRel.Domain
{
    public class ModelRepository<TModel, TState, TCommandStack> : IModelRepository<TModel, TState, TCommandStack>
        where TModel : class, IStateModel<TState, TCommandStack>
        where TState : class
        where TCommandStack : class, IStateCommandStack
    {
        /// <summary>
        /// Keys match by ISessionKey equality; SessionKey compares by PublicKey, so separate
        /// instances built from the same Guid reach the same model.
        /// </summary>
        private readonly ConcurrentDictionary<ISessionKey, RepositoryKeyState> _dicStates =
            new ConcurrentDictionary<ISessionKey, RepositoryKeyState>();

        public int SessionCount => _dicStates.Count;
        
        public bool ModelExists(ISessionKey key) => key != null && _dicStates.ContainsKey(key);

        public TModel GetCreateModel(ISessionKey key, Func<ISessionKey, TModel> fnCreateState)
        {
            // A null key returns null here instead of reaching ConcurrentDictionary, which throws
            // on null keys.
            if (key == null)
                return default(TModel);

            // When threads race on a new key, GetOrAdd may call fnCreateState more than once, but
            // only one result is stored and returned to every caller.
            var state =
                _dicStates
                    .GetOrAdd(key, _ => new RepositoryKeyState(fnCreateState.Invoke(_)));

            return state?.Model;
        }

        /// <summary>
        /// A snapshot of the models present at the moment of the call; later additions or removals
        /// are not reflected.
        /// </summary>
        public ImmutableArray<TModel> GetAllModels() => _dicStates.Values.ToImmutableArray(x => x.Model);

        public TState GetModelState(ISessionKey key) => _GetFromState(key, x => x.WorkflowState);

        public TCommandStack GetCommandStack(ISessionKey key) => _GetFromState(key, x => x.CommandStack);

        public IObservable<bool> GetCanEditDataObservable(ISessionKey sessionKey) => _GetFromState(sessionKey, x => x.GetObservableCanEdit());

        public IDisposable GetEditBlocker(ISessionKey key) => _GetFromState(key, x => x.CreateEditBlocker());

        public bool ClearState(ISessionKey key)
        {
            if (key == null)
                return false;

            // The entry is removed before it is disposed, so later lookups miss the key instead of
            // finding a disposed model; returns false if the key was absent.
            var ok = _dicStates.TryRemove(key, out var state);
            state?.Dispose();
            return ok;
        }

        /// <summary>
        /// A null or missing key yields null without calling fnSelect.
        /// </summary>
        private T _GetFromState<T>(ISessionKey key, Func<TModel, T> fnSelect) where T : class
            => _GetByKey(key, x => fnSelect.Invoke(x.Model));

        private T _GetByKey<T>(ISessionKey key, Func<RepositoryKeyState, T> fnSelect) where T : class
        {
            if (key == null)
                return default(T);

            // TryGet falls back to null for a missing key, and the miss is logged as a warning
            // naming the state type.
            var state = _dicStates.TryGet(key, null);
            {
                if (state == null)
                    Log.Warning("ModelRepository for {state}: Could not find item for key", typeof(TState));
            }
            return state == null ? default(T) : fnSelect.Invoke(state);
        }

        /// <summary>
        /// Per-key wrapper: the model plus a cache of disposables keyed by their type, all disposed
        /// together when the key is cleared.
        /// </summary>
        private class RepositoryKeyState : IDisposable
        {
            private readonly ICache<Type, IDisposable> _cacheByType = Cache.CreateConcurrent<Type, IDisposable>();

            public RepositoryKeyState(TModel model)
            {
                Model = model;
            }

            public TModel Model { get; }

            /// <summary>
            /// Returns the instance cached under typeof(T), creating it only on the first request
            /// for that type.
            /// </summary>
            public T GetOrAddOnType<T>(Func<T> fnCreate) where T : class, IDisposable
                => _cacheByType
                    .GetOrAdd(typeof(T), _ => fnCreate.Invoke()) as T;

            /// <summary>
            /// The model is disposed before the cached items.
            /// </summary>
            public void Dispose()
            {
                Model.Dispose();
                _cacheByType.Items.ForEach(x => x.Dispose());
            }
        }
    }

    /// <summary>
    /// Repository closed over the workflow types, with no behaviour of its own.
    /// </summary>
    public class WorkflowModelRepository : ModelRepository<IWorkflowModel, IWorkflowState, IWorkflowCommandStack>, IWorkflowModelRepository
    {
    }
}
