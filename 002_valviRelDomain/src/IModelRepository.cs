/*
 * Contract for a per-session store of models, each bundling a state and a command stack, plus an
 * alias fixed to workflow types.
 */
using System;
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public interface IModelRepository<TModel, out TState, out TCommandStack>
        where TModel : IStateModel<TState, TCommandStack>
        where TCommandStack : IStateCommandStack
    {
        int SessionCount { get; }
        bool ModelExists(ISessionKey key);
        /// <summary>
        /// Returns the model already stored for the key, or builds one with the given function.
        /// </summary>
        TModel GetCreateModel(ISessionKey key, Func<ISessionKey, TModel> fnCreateState);
        ImmutableArray<TModel> GetAllModels();
        TState GetModelState(ISessionKey key);
        TCommandStack GetCommandStack(ISessionKey key);
        bool ClearState(ISessionKey createDomainKey);

        IObservable<bool> GetCanEditDataObservable(ISessionKey sessionKey);

        /// <summary>
        /// Returns a disposable that keeps editing blocked for that session until it is disposed.
        /// </summary>
        IDisposable GetEditBlocker(ISessionKey key);
    }

    /// <summary>
    /// Fixes the type parameters to the workflow model, state and command stack.
    /// </summary>
    public interface IWorkflowModelRepository : IModelRepository<IWorkflowModel, IWorkflowState, IWorkflowCommandStack>
    {

    }
}
