/*
 * Undo/redo stack over a state. CanUndo and CanRedo are observables, and Execute runs a command
 * function against the state under an action type. The generic Execute also takes an identity and
 * a flag that asks to merge the command with the previous one.
 */
using System;

namespace valviRel.Domain
{

    public interface IStateCommandStack : IDisposable
    {
        IObservable<bool> CanUndo();
        IObservable<bool> CanRedo();

        IDisposable WithOneWayCommand();
        bool Undo();
        bool Redo();
    }

    public interface IStateCommandStack<TCommandType, out TState> : IStateCommandStack where TState : ICommandStackState
    {
        CommandStackState<TCommandType> GetStackState();
        bool Execute(TCommandType actionType, Func<TState, bool> command);
        bool Execute<T>(TCommandType actionType, T identity, Func<TState, bool> command, bool tryMergePrevious) where T : IEquatable<T>;
    }
}
