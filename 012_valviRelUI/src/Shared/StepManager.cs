/*
 * Runs a linear, step-by-step sequence, such as a wizard, over steps identified by values of T and
 * linked both ways in the order AddStep was called. Each step holds guard callbacks that can veto
 * a move and after-callbacks that run once a move is accepted. Start enters the first step, and
 * TryMoveNext and TryMoveBack then move one link at a time. _currentStep is the only navigation
 * state. It stays null until Start succeeds, so AddStep must be called before Start, and Start
 * before TryMoveNext, which throws otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;

namespace valviRel.UI.Shared
{
    public class StepManager<T>
    {
        /// <summary>
        /// Step implements both builder interfaces. The callback given to AddStep sees only
        /// IStepBuilder, whose one member, WithIdentifier, returns this same object as the
        /// continuation, so an identifier is set before any hooks are chained.
        /// </summary>
        private class Step : IStepBuilderContinuation, IStepBuilder
        {
            public T Identifier { get; private set; }
            public Step NextStep { get; set; }
            public Step PreviousStep { get; set; }

            /// <summary>
            /// Guard lists are run in the order they were registered, and the first false cancels
            /// the move. WhenNext runs when leaving this step forward, WhenBack when leaving it
            /// backward, and WhenEnter when this step is the target, including at Start.
            /// </summary>
            public List<Func<StepChangingArgs, Task<bool>>> WhenNext { get; } = new List<Func<StepChangingArgs, Task<bool>>>();
            public List<Func<StepChangingArgs, Task<bool>>> WhenBack { get; } = new List<Func<StepChangingArgs, Task<bool>>>();
            public List<Func<StepChangingArgs, Task<bool>>> WhenEnter { get; } = new List<Func<StepChangingArgs, Task<bool>>>();

            /// <summary>
            /// These run only after every guard of a move has passed. Their results cannot cancel
            /// the move.
            /// </summary>
            public List<Func<StepChangingArgs, Task>> AfterEnterTasks { get; } = new List<Func<StepChangingArgs, Task>>();
            public List<Func<StepChangingArgs, Task>> AfterExitTasks { get; } = new List<Func<StepChangingArgs, Task>>();

            public IStepBuilderContinuation OnNext(Func<StepChangingArgs, bool> action)
            {
                // Wraps the synchronous result in a completed task so both kinds of guard share
                // one list.
                return OnNext(args => Task.FromResult(action(args)));
            }

            public IStepBuilderContinuation OnNext(Func<StepChangingArgs, Task<bool>> action)
            {
                WhenNext.Add(action);
                return this;
            }

            public IStepBuilderContinuation OnBack(Func<StepChangingArgs, bool> action)
            {
                return OnBack(args => Task.FromResult(action(args)));
            }

            public IStepBuilderContinuation OnBack(Func<StepChangingArgs, Task<bool>> action)
            {
                WhenBack.Add(action);
                return this;
            }

            public IStepBuilderContinuation OnEnter(Func<StepChangingArgs, bool> action)
            {
                return OnEnter(args => Task.FromResult(action(args)));
            }

            public IStepBuilderContinuation OnEnter(Func<StepChangingArgs, Task<bool>> action)
            {
                WhenEnter.Add(action);
                return this;
            }

            public IStepBuilderContinuation AfterEnter(Action<StepChangingArgs> action)
            {
                // Hands the action to the library's BindWithFixedReturn with Task.CompletedTask,
                // so it can be stored in the same Func list as asynchronous callbacks.
                return AfterEnter(action.BindWithFixedReturn(Task.CompletedTask));
            }

            public IStepBuilderContinuation AfterEnter(Func<StepChangingArgs, Task> action)
            {
                AfterEnterTasks.Add(action);
                return this;
            }

            public IStepBuilderContinuation AfterExit(Action<StepChangingArgs> action)
            {
                return AfterExit(action.BindWithFixedReturn(Task.CompletedTask));
            }

            public IStepBuilderContinuation AfterExit(Func<StepChangingArgs, Task> action)
            {
                AfterExitTasks.Add(action);
                return this;
            }

            public IStepBuilderContinuation WithIdentifier([NotNull] T identifier)
            {
                // If this is never called, Identifier stays default(T).
                Identifier = identifier;
                return this;
            }
        }
        
        /// <summary>
        /// One instance is built per move and passed to every callback of that move. At Start,
        /// OldStep is default(T).
        /// </summary>
        public class StepChangingArgs
        {
            public T NewStep { get; }
            public T OldStep { get; }
            public EStepDirection Direction { get; }

            public StepChangingArgs(EStepDirection direction, [NotNull] T oldStep, [NotNull] T newStep)
            {
                NewStep = newStep;
                OldStep = oldStep;
                Direction = direction;
            }
        }

        public interface IStepBuilder
        {
            IStepBuilderContinuation WithIdentifier([NotNull] T identifier);
        }

        public interface IStepBuilderContinuation
        {
            IStepBuilderContinuation OnNext(Func<StepChangingArgs, bool> action);
            IStepBuilderContinuation OnNext(Func<StepChangingArgs, Task<bool>> action);
            IStepBuilderContinuation OnBack(Func<StepChangingArgs, bool> action);
            IStepBuilderContinuation OnBack(Func<StepChangingArgs, Task<bool>> action);
            IStepBuilderContinuation OnEnter(Func<StepChangingArgs, bool> action);
            IStepBuilderContinuation OnEnter(Func<StepChangingArgs, Task<bool>> action);
            IStepBuilderContinuation AfterEnter(Action<StepChangingArgs> action);
            IStepBuilderContinuation AfterEnter(Func<StepChangingArgs, Task> action);
            IStepBuilderContinuation AfterExit(Action<StepChangingArgs> action);
            IStepBuilderContinuation AfterExit(Func<StepChangingArgs, Task> action);
        }

        /// <summary>
        /// _firstStep and _lastStep are the ends of the chain, kept by AddStep. _lastStep is needed
        /// to append in constant time.
        /// </summary>
        private Step _currentStep;
        private Step _lastStep;
        private Step _firstStep;

        /// <summary>
        /// Before Start it falls back to the first step's identifier.
        /// </summary>
        public T CurrentStep => (_currentStep ?? _firstStep).Identifier;

        /// <summary>
        /// Gives default(T) both before Start and while on the first step.
        /// </summary>
        public T PreviousStep => _currentStep?.PreviousStep == null ? default : _currentStep.PreviousStep.Identifier;

        /// <summary>
        /// The builder runs before the step is linked. Adding A, then B, then C gives
        /// A&lt;-&gt;B&lt;-&gt;C, with A first and C last.
        /// </summary>
        public StepManager<T> AddStep([NotNull] Action<IStepBuilder> stepBuilder)
        {
            var step = new Step();
            stepBuilder.Invoke(step);

            if (_firstStep == null)
            {
                _firstStep = step;
            }
            else
            {
                _lastStep.NextStep = step;
                step.PreviousStep = _lastStep;
            }

            _lastStep = step;

            return this;
        }

        /// <summary>
        /// The first step's enter guards get OldStep default(T). If one returns false, _currentStep
        /// is left as it was, so TryMoveNext still throws after a first failed Start. Here the
        /// after-enter tasks are all started together and awaited with Task.WhenAll, unlike the
        /// moves, which use ForEachAsync.
        /// </summary>
        public async Task<bool> Start()
        {
            var change = new StepChangingArgs(EStepDirection.Next, default, _firstStep.Identifier);

            foreach (var whenEnter in _firstStep.WhenEnter)
            {
                if (!await whenEnter(change))
                {
                    return false;
                }
            }

            await Task.WhenAll(_firstStep.AfterEnterTasks.Select(x => x(change)));

            _currentStep = _firstStep;
            return true;
        }

        public async Task<bool> TryMoveNext()
        {
            if (_currentStep == null)
            {
                throw new InvalidOperationException("Step Manager not yet started");
            }
            
            // At the last step it returns false without running any callback.
            if (_currentStep.NextStep == null)
            {
                return false;
            }
            
            var change = new StepChangingArgs(EStepDirection.Next, _currentStep.Identifier, _currentStep.NextStep.Identifier);

            foreach (var whenNext in _currentStep.WhenNext)
            {
                if (!await whenNext(change))
                {
                    return false;
                }
            }

            // The target's enter guards run only after all of the current step's WhenNext guards
            // have passed. A veto here therefore comes after WhenNext callbacks have already run,
            // and any side effects they had are not undone.
            foreach (var whenEnter in _currentStep.NextStep.WhenEnter)
            {
                if (!await whenEnter(change))
                {
                    return false;
                }
            }

            // Exit tasks run while _currentStep is still the old step, then the pointer moves,
            // then the new step's enter tasks run. If an exit task throws, the step does not
            // change.
            await _currentStep.AfterExitTasks.ForEachAsync(x => x(change));

            _currentStep = _currentStep.NextStep;
            
            await _currentStep.AfterEnterTasks.ForEachAsync(x => x(change));

            return true;
        }

        public async Task<bool> TryMoveBack()
        {
            // Unlike TryMoveNext, this returns false rather than throwing when Start has not run,
            // and also on the first step.
            if (_currentStep?.PreviousStep == null)
            {
                return false;
            }
            
            var change = new StepChangingArgs(EStepDirection.Back, _currentStep.Identifier, _currentStep.PreviousStep.Identifier);
            
            foreach (var whenBack in _currentStep.WhenBack)
            {
                if (!await whenBack(change))
                {
                    return false;
                }
            }
            
            // As in TryMoveNext, a veto from the previous step's enter guards comes after WhenBack
            // has already run.
            foreach (var whenEnter in _currentStep.PreviousStep.WhenEnter)
            {
                if (!await whenEnter(change))
                {
                    return false;
                }
            }
            
            await _currentStep.AfterExitTasks.ForEachAsync(x => x(change));

            _currentStep = _currentStep.PreviousStep;
            
            await _currentStep.AfterEnterTasks.ForEachAsync(x => x(change));

            return true;
        }
    }
}
