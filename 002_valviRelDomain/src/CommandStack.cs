/*
 * Implements undo and redo with snapshots of a shared state object. Each executed command captures
 * the state's data before and after it runs, and undo or redo restores one of those snapshots
 * through ApplyStateData rather than reversing the command. Execute runs the command, pushes a
 * StateChange onto the undo stack and clears the redo stack, while Undo and Redo move entries
 * between the two stacks. Every public action goes through _PerformAction, which refuses to run
 * while a one-way block is open and ticks the change subject on success. CanUndo and CanRedo are
 * derived from that subject.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Domain
{
    /// <summary>
    /// Immutable read-out of a stack: total undos and redos run so far, plus the command types
    /// waiting on each stack.
    /// </summary>
    public class CommandStackState<T>
    {
        public CommandStackState(int totalExecutedUndoCount, int totalExecutedRedoCount, ImmutableArray<T> undoActions,
            ImmutableArray<T> redoActions)
        {
            TotalExecutedUndoCount = totalExecutedUndoCount;
            TotalExecutedRedoCount = totalExecutedRedoCount;
            UndoActions = undoActions;
            RedoActions = redoActions;
        }

        public int TotalExecutedUndoCount { get; }
        public int TotalExecutedRedoCount { get; }
        public ImmutableArray<T> UndoActions { get; }
        public ImmutableArray<T> RedoActions { get; }
    }

    public abstract class CommandStack<TCommandType, TState> : IStateCommandStack<TCommandType, TState>
        where TCommandType : IEquatable<TCommandType>
        where TState : ICommandStackState
    {
        /// <summary>
        /// State that commands mutate and that snapshots are captured from and applied to; Dispose
        /// leaves it alone.
        /// </summary>
        private readonly TState _state;

        /// <summary>
        /// Count of open WithOneWayCommand scopes; while above zero, Execute, Undo and Redo return
        /// false and CanUndo/CanRedo report false.
        /// </summary>
        private int _blockingCount = 0;
        /// <summary>
        /// Running totals of successful undos and redos; they only grow and are reported through
        /// GetStackState, not the stack sizes.
        /// </summary>
        private int _undoCount;
        private int _redoCount;

        /// <summary>
        /// Each entry holds both snapshots, so it serves as undo data (Previous) and redo data
        /// (Next) as it moves between the stacks.
        /// </summary>
        private readonly Stack<StateChange> _undoStack = new Stack<StateChange>();
        private readonly Stack<StateChange> _redoStack = new Stack<StateChange>();

        /// <summary>
        /// Ticked after each successful action, each block change and on disposal; CanUndo/CanRedo
        /// re-evaluate on every tick.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _subjectChange = DisposeSafe.CreateSubject<Unit>();

        protected CommandStack(TState state)
        {
            _state = state;
        }

        public CommandStackState<TCommandType> GetStackState()
            => new CommandStackState<TCommandType>(_undoCount, _redoCount,
                    _undoStack.ToImmutableArray(x => x.CommandType), _redoStack.ToImmutableArray(x => x.CommandType));

        public IObservable<bool> CanUndo() => _GetStackChangeObservable(_undoStack);
        public IObservable<bool> CanRedo() => _GetStackChangeObservable(_redoStack);

        /// <summary>
        /// Unkeyed form: uses an empty string as the identity and never merges with the previous
        /// entry.
        /// </summary>
        public bool Execute(TCommandType actionType, Func<TState, bool> command)
            => _PerformAction(() => _Execute(actionType, string.Empty, command, false));

        /// <summary>
        /// With tryMergePrevious, repeated executions with the same command type and an equal
        /// identity collapse into one undo entry. Example: three edits to one field with the same
        /// identity give one undo step that restores the state from before the first edit.
        /// </summary>
        public bool Execute<T>(TCommandType actionType, T identity, Func<TState, bool> command,
            bool tryMergePrevious)
            where T : IEquatable<T>
        => _PerformAction(() => _Execute(actionType, identity, command, tryMergePrevious));

        /// <summary>
        /// The first delegate raises the block count and the second lowers it, and each ticks the
        /// change subject so CanUndo/CanRedo observers see the new value; nested scopes are counted
        /// separately.
        /// </summary>
        public IDisposable WithOneWayCommand()
            => new DisposeAction<int>(_blockingCount,
                () => {
                    Interlocked.Increment(ref _blockingCount);
                    _OnNextSubjectChange();
                },
                _ => {
                    Interlocked.Decrement(ref _blockingCount);
                    _OnNextSubjectChange();
                });

        public bool Undo() => _PerformAction(_UndoAction);
        public bool Redo() => _PerformAction(_RedoAction);

        /// <summary>
        /// Clears both stacks and ticks before disposing the subject, so subscribers that last saw
        /// true receive a final false.
        /// </summary>
        public void Dispose()
        {
            _undoStack.Clear();
            _redoStack.Clear();

            _OnNextSubjectChange();

            _subjectChange.Dispose();
        }

        private bool _PerformAction(Func<bool> fnPerform)
        {
            // A blocked action is logged and rejected without running fnPerform, so the stacks and
            // the state stay untouched.
            if (_blockingCount > 0)
            {
                Log.Error("Should not execute command whilst blocking undo/redo");
                return false;
            }

            var success = fnPerform.Invoke();
            // A failed action does not tick, so observers only hear of real changes.
            if (success)
            {
                _OnNextSubjectChange();
            }

            return success;
        }

        private bool _UndoAction()
        {
            // A null from PopSafe is treated as an empty stack and makes Undo return false.
            var currentState = _undoStack.PopSafe();
            if (currentState == null)
            {
                Log.Error("No Action on Undo Stack");
                return false;
            }

            // The entry moves to the redo stack and the state goes back to its Previous snapshot;
            // Redo mirrors this with Next.
            _PerformStackAction(_redoStack, currentState, currentState.Previous, ref _undoCount);
            return true;
        }

        private bool _RedoAction()
        {
            var redoAction = _redoStack.PopSafe();
            if (redoAction == null)
            {
                Log.Error("No Action on Redo Stack");
                return false;
            }

            _PerformStackAction(_undoStack, redoAction, redoAction.Next, ref _redoCount);
            return true;
        }

        private IObservable<bool> _GetStackChangeObservable(Stack<StateChange> stack)
        {
            // True only when no block is open and the given stack holds entries.
            bool _CanPerformStackActionNow() => _blockingCount == 0 && stack.Any();
            var fnUnit = Funcs.Bind(_CanPerformStackActionNow);

            // Each tick maps to a fresh evaluation of the check, the stream is seeded with one
            // evaluation, and consecutive repeats are suppressed.
            return 
                _subjectChange
                    .SafeObservable()
                    .Select(fnUnit.Run1)   
                    .WithInitialValue(fnUnit.Run, nameof(_GetStackChangeObservable))
                    .DistinctUntilChangedSafe();
        }

        private bool _Execute<T>(TCommandType actionType, T identity, Func<TState, bool> command,
            bool tryMergePrevious) where T : IEquatable<T>
        {
            // Reuses the top entry's Next as the before snapshot, so adjacent entries share
            // snapshot objects; a fresh capture happens only when the undo stack is empty.
            var previousData = _undoStack.PeekSafe()?.Next ?? _state.CaptureStateData();

            // A command returning false adds no entry and leaves both stacks as they were.
            if (!command.Invoke(_state))
                return false;

            ICommandStackData mergedPreviousData;
            if (tryMergePrevious)
            {
                // Merges only when the top entry has the same identity type, an equal command type
                // and an equal identity; the new entry keeps the older Previous, so one undo jumps
                // back past every merged step.
                if (_undoStack.PeekSafe() is StateChangeKeyed<T> undoKeyed && undoKeyed.CommandType.EqualsSafe(actionType) && undoKeyed.Identity.EqualsSafe(identity))
                {
                    _undoStack.PopSafe();
                    mergedPreviousData = undoKeyed.Previous;
                }
                else
                {
                    mergedPreviousData = previousData;
                }
            }
            else
            {
                mergedPreviousData = previousData;
            }

            var nextData = _state.CaptureStateData();

            var stateChange = new StateChangeKeyed<T>(actionType, identity, mergedPreviousData, nextData);

            // Reference equality only: this catches a state that hands back the same snapshot
            // object, not equal contents.
            if (ReferenceEquals(stateChange.Previous, stateChange.Next))
                Log.Warning("ConsultationStateData has not changed over transaction. Undo/Redo will be no-op");

            _undoStack.Push(stateChange);
            // A new command discards every redo entry, since they no longer follow from the
            // current state.
            _redoStack.Clear();

            return true;
        }

        /// <summary>
        /// Shared by Undo and Redo: counts the action, pushes the entry onto the opposite stack,
        /// then applies the chosen snapshot.
        /// </summary>
        private void _PerformStackAction(Stack<StateChange> pushStack, StateChange stateChange,
            ICommandStackData applyStateData, ref int actionCount)
        {
            actionCount++;
            pushStack.Push(stateChange);
            _state.ApplyStateData(applyStateData);
        }

        private void _OnNextSubjectChange() => _subjectChange.TickUnit();

        /// <summary>
        /// One undo step: the command type and the snapshots from before (Previous) and after
        /// (Next) it ran.
        /// </summary>
        private abstract class StateChange
        {
            protected StateChange(TCommandType commandType, ICommandStackData previous, ICommandStackData next)
            {
                CommandType = commandType;
                Previous = previous;
                Next = next;
            }

            public TCommandType CommandType { get; }
            public ICommandStackData Previous { get; }
            public ICommandStackData Next { get; }
        }

        /// <summary>
        /// Adds the identity used to decide merges; Execute always creates this subtype.
        /// </summary>
        private class StateChangeKeyed<T> : StateChange where T : IEquatable<T>
        {
            public StateChangeKeyed(TCommandType commandType, T identity, ICommandStackData previous,
                ICommandStackData next) : base(commandType, previous, next)
            {
                Identity = identity;
            }

            public T Identity { get; }
        }
    }
}
