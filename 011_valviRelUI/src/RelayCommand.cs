using System;
using System.Windows.Input;

namespace valviRel.UI
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. The default return value for the CanExecute method
    /// is 'true'.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        /// <summary>
        /// Starts with an empty handler, so raising never needs a null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = delegate { };

        public RelayCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public RelayCommand(Action<T> executeMethod, Func<bool> canExecuteMethodFunc)
        {
            _executeMethod = executeMethod;
            _canExecuteMethodFunc = canExecuteMethodFunc;
        }

        /// <summary>
        /// Bound controls refresh their enabled state only when this is called after the
        /// predicate's inputs change.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }

        #region ICommand Members

        /// <summary>
        /// A given predicate always decides; without one, executable only if an action was passed.
        /// The parameter is never used.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (_canExecuteMethodFunc != null)
                return _canExecuteMethodFunc();

            return _executeMethod != null;
        }

        public void Execute(object parameter)
        {
            // A direct cast: a parameter of another type throws, and null throws when T is a
            // non-nullable value type.
            _executeMethod?.Invoke((T)parameter);
        }

        #endregion

        private readonly Action<T> _executeMethod;
        private readonly Func<bool> _canExecuteMethodFunc;
    }

    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other objects by invoking delegates. The default return value for the CanExecute method
    /// is 'true'
    /// </summary>
    public class RelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged = delegate { };

        public RelayCommand(Action executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public RelayCommand(Action executeMethod, Func<bool> canExecuteMethodFunc)
        {
            _executeMethod = executeMethod;
            _canExecuteMethodFunc = canExecuteMethodFunc;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }

        #region ICommand Members

        /// <summary>
        /// Same rule as the generic form: the predicate wins, else executable only with an action.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (_canExecuteMethodFunc != null)
                return _canExecuteMethodFunc();

            return _executeMethod != null;
        }

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            _executeMethod?.Invoke();
        }

        #endregion

        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethodFunc;
    }
}
