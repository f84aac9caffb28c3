/*
 * Wraps a RoutedEventArgs behind virtual properties whose setters write through, so a view model
 * setting Handled or Source changes the live event being routed.
 */
using System.Windows;

namespace valviRel.UI.Shared
{
    public class ViewModelRoutedEventArgs
    {
        private readonly RoutedEventArgs _routedEventArgs;

        public ViewModelRoutedEventArgs(RoutedEventArgs routedEventArgs)
        {
            _routedEventArgs = routedEventArgs;
        }

        /// <summary>
        /// Leaves the wrapped arguments null; members a derived type does not override throw
        /// NullReferenceException when used.
        /// </summary>
        protected ViewModelRoutedEventArgs()
        {
        }

        public virtual RoutedEvent RoutedEvent
        {
            get => _routedEventArgs.RoutedEvent;
            set => _routedEventArgs.RoutedEvent = value;
        }

        public virtual bool Handled
        {
            get => _routedEventArgs.Handled;
            set => _routedEventArgs.Handled = value;
        }

        public virtual object Source
        {
            get => _routedEventArgs.Source;
            set => _routedEventArgs.Source = value;
        }

        public virtual object OriginalSource => _routedEventArgs.OriginalSource;
    }
}
