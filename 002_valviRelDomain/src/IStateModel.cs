/*
 * Ties a session key to a workflow state and its command stack. It exposes whether editing is
 * allowed as an observable, and edit blockers are returned as IDisposable.
 */
using System;

namespace valviRel.Domain
{

    public interface IStateModel<out TState, out TCommandStack> : IDisposable where TCommandStack : IStateCommandStack
    {
        ISessionKey SessionKey { get; }
        TState WorkflowState { get; }

        TCommandStack CommandStack { get; }

        IObservable<bool> GetObservableCanEdit();

        IDisposable CreateEditBlocker();
    }
}
