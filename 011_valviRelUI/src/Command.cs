/*
 * ICommand implementations that run asynchronous delegates for WPF bindings. Execute hands the
 * task from ExecuteAsync to PerformSafe.PerformTask, together with an error message and log level.
 * CanExecute uses the optional predicate if there is one, or otherwise checks that an execute
 * delegate exists. SingleExecuteAsyncRelayCommand adds a busy flag, so a second run cannot start
 * until the first one finishes. It raises CanExecuteChanged around each run so that bound controls
 * re-query.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.UI
{
    // https://docs.microsoft.com/en-us/windows/uwp/design/controls-and-patterns/commanding
    public class AsyncRelayCommand : ICommand
    {
        private readonly Func<Task> _executeMethod;
        private readonly Func<bool> _canExecuteMethodFunc;

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged = (a, b) => { };

        public AsyncRelayCommand(Func<Task> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public AsyncRelayCommand(Func<Task> executeMethod, Func<bool> canExecuteMethodFunc)
        {
            _executeMethod = executeMethod;
            _canExecuteMethodFunc = canExecuteMethodFunc;
        }

        public void RaiseCanExecuteChanged()
        {
            // The event starts with a no-op handler, so it can be raised without a null check even
            // when nothing has subscribed.
            CanExecuteChanged(this, EventArgs.Empty);
        }

        public virtual bool CanExecute(object parameter)
        {
            // A supplied predicate decides on its own; without one the command is enabled only
            // when an execute delegate was given. The parameter is ignored.
            return _canExecuteMethodFunc?.Invoke() ?? _executeMethod != null;
        }

        public void Execute(object parameter)
        {
            PerformSafe.PerformTask(() => ExecuteAsync(parameter), $"Failed to execute AsyncRelayCommand", LogEventLevel.Error);
        }

        /// <summary>
        /// Returns null instead of a task when no execute delegate was supplied.
        /// </summary>
        public virtual Task ExecuteAsync(object parameter) => _executeMethod?.Invoke();
    }

    public class SingleExecuteAsyncRelayCommand : AsyncRelayCommand
    {
        private bool _isExecuting;
        private readonly object _executingLock = new object();

        public SingleExecuteAsyncRelayCommand(Func<Task> executeMethod) : base(executeMethod) { }

        /// <summary>
        /// Stays false for the whole run, even if the base check would allow execution.
        /// </summary>
        public override bool CanExecute(object parameter) => !_isExecuting && base.CanExecute(parameter);

        public override async Task ExecuteAsync(object parameter)
        {
            // Only the call that wins the begin check runs the delegate; any overlapping call
            // returns at once without doing anything.
            if (_TrySignalExecutingBeginCritical(parameter))
            {
                try
                {
                    // Raised after the flag is set, so bound controls re-query and show the
                    // command as disabled while it runs.
                    RaiseCanExecuteChanged();

                    await base.ExecuteAsync(parameter);
                }
                finally
                {
                    // Inside finally, so the flag is cleared and the controls re-enabled even when
                    // the awaited task faults; otherwise the command would stay disabled.
                    _SignalExecutingEnd();
                    RaiseCanExecuteChanged();
                }
            }
        }

        private bool _TrySignalExecutingBeginCritical(object parameter)
        {
            // This quick check skips the lock while a run is already underway. Inside the lock,
            // CanExecute checks _isExecuting again, so of two racing calls only the first can set
            // the flag.
            if (_isExecuting) return false;

            lock (_executingLock)
            {
                if (CanExecute(parameter))
                {
                    _isExecuting = true;
                    return true;
                }
            }

            return false;
        }

        private void _SignalExecutingEnd() => _isExecuting = false;
    }

    public class AsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T, Task> _executeMethod;
        private readonly Func<bool> _canExecuteMethodFunc;

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged = (a, b) => { };

        public AsyncRelayCommand(Func<T, Task> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public AsyncRelayCommand(Func<T, Task> executeMethod, Func<bool> canExecuteMethodFunc)
        {
            _executeMethod = executeMethod;
            _canExecuteMethodFunc = canExecuteMethodFunc;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecuteMethodFunc?.Invoke() ?? _executeMethod != null;
        }

        public void Execute(object parameter)
        {
            PerformSafe.PerformTask(() => ExecuteAsync(parameter), $"Failed to execute AsyncRelayCommand<T>", LogEventLevel.Error);
        }

        /// <summary>
        /// The parameter is cast to T, so an argument of another type throws InvalidCastException,
        /// and a null argument throws when T is a value type.
        /// </summary>
        public virtual Task ExecuteAsync(object parameter) => _executeMethod?.Invoke((T)parameter);
    }
}
