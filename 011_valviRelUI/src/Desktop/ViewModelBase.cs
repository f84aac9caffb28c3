// The UI files name ViewModelBase with no using of their own.
global using valviRel.Desktop.Shared.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace valviRel.Desktop.Shared.ViewModels
{
    /// <summary>
    /// Base of the bindable view models: stores a property's value and raises PropertyChanged when
    /// it changes, with variants that run an action or dispose the value replaced.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and notifies only when it differs from the current one.
        /// </summary>
        protected virtual void SetProperty<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            _Set(ref member, val, propertyName);
        }

        /// <summary>
        /// SetPropertyWithAction under the name the patient details form calls.
        /// </summary>
        protected void SetProperty<T>(ref T member, T val, Action<T> action, bool forceUpdate, [CallerMemberName] string propertyName = null)
        {
            SetPropertyWithAction(ref member, val, action, propertyName, forceUpdate);
        }

        /// <summary>
        /// Like SetProperty, but not overridable, so a derived class's extra work is skipped.
        /// </summary>
        protected void SetPropertyExplicit<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            _Set(ref member, val, propertyName);
        }

        /// <summary>
        /// The action runs after the notification, and only when the value changed (or always, with forceUpdate).
        /// </summary>
        protected void SetPropertyWithAction<T>(ref T member, T val, Action<T> action, [CallerMemberName] string propertyName = null, bool forceUpdate = false)
        {
            if (_Set(ref member, val, propertyName, forceUpdate)) action?.Invoke(val);
        }

        /// <summary>
        /// The task is started and not awaited, as a setter cannot wait for it.
        /// </summary>
        protected void SetPropertyWithActionTask<T>(ref T member, T val, Func<T, Task> action, [CallerMemberName] string propertyName = null)
        {
            if (_Set(ref member, val, propertyName)) action?.Invoke(val);
        }

        protected void SetPropertyWithActionNewAndPrevious<T>(ref T member, T val, Action<(T Previous, T New)> action, [CallerMemberName] string propertyName = null)
        {
            var previous = member;
            if (_Set(ref member, val, propertyName)) action?.Invoke((previous, val));
        }

        protected void SetPropertyAndDisposeOldValueOnChange<T>(ref T member, T val, [CallerMemberName] string propertyName = null)
        {
            var previous = member;
            if (_Set(ref member, val, propertyName)) (previous as IDisposable)?.Dispose();
        }

        protected void SetPropertyWithActionAndDisposeOldValueOnChange<T>(ref T member, T val, Action<T> action, [CallerMemberName] string propertyName = null)
        {
            var previous = member;
            if (!_Set(ref member, val, propertyName)) return;
            (previous as IDisposable)?.Dispose();
            action?.Invoke(val);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChangedExplicit(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        private bool _Set<T>(ref T member, T val, string propertyName, bool forceUpdate = false)
        {
            if (!forceUpdate && EqualityComparer<T>.Default.Equals(member, val)) return false;
            member = val;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
