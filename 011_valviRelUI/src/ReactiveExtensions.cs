/*
 * Extension methods that turn WPF and INotifyPropertyChanged events into callbacks or Rx
 * observables, keep an ObservableCollection matched to an immutable list, and wire element
 * lifecycle events into a TrackedObservables. The observable versions use FromEventPattern, which
 * attaches the event handler per subscription and detaches it on dispose. The PipeChange family
 * attaches plain handlers that this code never detaches. SetState edits a collection in place,
 * item by item, instead of replacing it.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.UI
{
    public static class PropertyChangedExtensions
    {
        public static void PipeChange(this System.ComponentModel.INotifyPropertyChanged propertyChanged, Action onChange)
        {
            PipeChangeWhen(propertyChanged, _ => true, onChange);
        }

        public static void PipeChangeForProperty(this System.ComponentModel.INotifyPropertyChanged propertyChanged, string propertyName, Action onChange)
        {
            // Names are compared exactly, so a notification with a null or empty name, which by
            // convention means all properties, fires onChange only if propertyName is that same
            // value.
            PipeChangeWhen(propertyChanged, args => args.PropertyName == propertyName, onChange);
        }
        
        public static void PipeChangeWhen(this System.ComponentModel.INotifyPropertyChanged propertyChanged, Func<System.ComponentModel.PropertyChangedEventArgs, bool> didChange, Action onChange)
        {
            // The source keeps didChange and onChange reachable for as long as it lives, since
            // this handler is not removed.
            propertyChanged.PropertyChanged += (sender, args) => {
                if (didChange(args)) onChange();
            };
        }
    }
    
    public static class EventExtensions
    {
        /// <summary>
        /// Emits one Unit on the next LayoutUpdated and then completes; Take(1) disposes the
        /// subscription, which removes the handler, so later layout passes are ignored.
        /// </summary>
        public static IObservable<Unit> FirstLayoutChange(this FrameworkElement element)
        {
            return Observable.FromEventPattern<EventHandler, EventArgs>(
                    e => { element.LayoutUpdated += e; },
                    e => { element.LayoutUpdated -= e; })
                .Take(1)
                .Select(Funcs.Empty1<EventPattern<EventArgs>>);
        }

        /// <summary>
        /// Each ScrollChanged becomes a Unit, dropping the offset and extent details.
        /// </summary>
        public static IObservable<Unit> GetObservableScrollChanged(this ScrollViewer scroll)
        {
            return Observable.FromEventPattern<ScrollChangedEventHandler, ScrollChangedEventArgs>(
                    h => scroll.ScrollChanged += h,
                    h => scroll.ScrollChanged -= h)
                .ToObsUnit();
        }
    }

    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// The compiler picks this over Enumerable.Any for an ObservableCollection because the
        /// parameter type is more specific; it reads Count instead of enumerating.
        /// </summary>
        public static bool Any<T>(this ObservableCollection<T> collection)
        {
            return collection.Count > 0;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this System.Collections.Generic.IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }

        /// <summary>
        /// Every CollectionChanged emits a fresh snapshot of the whole collection, so three adds
        /// emit three times. The initial snapshot is taken when this method runs, not at
        /// subscription, because StartWith gets an already computed value.
        /// </summary>
        public static System.IObservable<System.Collections.Immutable.ImmutableArray<T>> ToObservableChanges<T>(this ObservableCollection<T> items, bool startWithInitialValue = false)
        {
            var changes = Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                    h => items.CollectionChanged += h,
                    h => items.CollectionChanged -= h)
                .Select(_ => items.ToImmutableArray());

            return startWithInitialValue 
                ? changes.StartWith(items.ToImmutableArray())
                : changes;
        }

        /// <summary>
        /// Each value is read through fnGetValue when a matching notification arrives;
        /// notifications for other names, including null or empty ones, are filtered out.
        /// </summary>
        public static IObservable<T> ToObservableChanges<TPropChange, T>(this TPropChange notify, string propertyName, Func<TPropChange, T> fnGetValue, bool startWithInitialValue = false)
            where TPropChange : System.ComponentModel.INotifyPropertyChanged
        {
            var observable = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    h => notify.PropertyChanged += h,
                    h => notify.PropertyChanged -= h)
                .Where(x => x.EventArgs.PropertyName == propertyName)
                .Select(a => fnGetValue(notify));

            return startWithInitialValue 
                ? observable.WithInitialValue(() => fnGetValue(notify), "ToObservableChanges") 
                : observable;
        }

        /// <summary>
        /// The property named by the expression, starting with its current value.
        /// </summary>
        public static IObservable<T> ToObservableChanges<TPropChange, T>(this TPropChange notify, System.Linq.Expressions.Expression<Func<TPropChange, T>> property)
            where TPropChange : System.ComponentModel.INotifyPropertyChanged
        {
            // Always starts with the current value; the expression is compiled on every call, and
            // its property name selects which notifications pass.
            return notify.ToObservableChanges(property.GetPropertyName(), property.Compile(), true);
        }

        #region Extensions

        // ref: https://stackoverflow.com/questions/3159451/observablecollection-overwriting-collection-properly-supporting-binding
        public static void SetState<T>(this ObservableCollection<T> collection, System.Collections.Immutable.ImmutableList<T> newItems)
            where T : class
        {
            // == on a class-constrained T compares references, so equal but distinct instances are
            // still replaced.
            SetState(collection, newItems, (a, b) => a == b);
        }
        
        /// <summary>
        /// A null newItems clears the collection. For [A,B,C,D] and [A,X], D and C are removed from
        /// the end, B is replaced by X and A stays. This raises one notification per change rather
        /// than a reset.
        /// </summary>
        public static void SetState<T>(this ObservableCollection<T> collection, System.Collections.Immutable.ImmutableList<T> newItems, Func<T, T, bool> fnAreSame)
            where T : class
        {
            var useItems = newItems ?? System.Collections.Immutable.ImmutableList<T>.Empty;

            // remove any extra items
            while (collection.Count > useItems.Count) collection.RemoveAt(collection.Count - 1);

            // replace existing
            var toReplace = Math.Min(useItems.Count, collection.Count);
            // Only positions where fnAreSame is false are assigned, so matching items keep their
            // place and raise no event.
            for (int i = 0; i < toReplace; i++) {
                var newItem = useItems[i];
                if (!fnAreSame(collection[i], newItem))
                {
                    collection[i] = newItem;
                }
            }

            // add new items
            for (var i = collection.Count; i < useItems.Count; i++) {
                // After the removal pass, collection.Count is at most useItems.Count, so only the
                // missing tail is appended.
                collection.Add(useItems[i]);
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Each method gives SubscribeAndRegister the add and remove delegates for one element event
    /// and a callback that ignores the event arguments.
    /// </summary>
    public static class TrackedObservablesExtensions
    {
        public static void RegisterOnLoaded(this TrackedObservables tracked, FrameworkElement element, Action onLoaded)
        {
            tracked
                .SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Loaded += h,
                    h => element.Loaded -= h,
                    _ => onLoaded());
        }
        
        public static void RegisterOnDataContextChanged(this TrackedObservables tracked, FrameworkElement element, Action onDataContextChanged)
        {
            tracked
                .SubscribeAndRegister<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    h => element.DataContextChanged += h,
                    h => element.DataContextChanged -= h,
                    _ => onDataContextChanged());
        }

        public static void BindDisposeOnUnloaded(this TrackedObservables tracked, FrameworkElement element, Action fnCustomDispose = null)
        {
            tracked
                .SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Unloaded += h,
                    h => element.Unloaded -= h,
                    _ => {
                        // The tracked set is disposed before fnCustomDispose runs.
                        tracked.Dispose();
                        fnCustomDispose?.Invoke();
                    });
        }

        public static void RegisterOnVisible(this TrackedObservables tracked, FrameworkElement element, Action onVisibleChanged)
        {
            tracked
                .SubscribeAndRegister<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    h => element.IsVisibleChanged += h,
                    h => element.IsVisibleChanged -= h,
                    _ => onVisibleChanged());
        }
    }
}
