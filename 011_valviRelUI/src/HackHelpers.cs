/*
 * Static WPF helpers for removing routed event handlers through reflection, animating vertical
 * scrolling, searching the visual tree up and down, acting on a typed DataContext and styling tab
 * borders. Each scroll entry point finds the nearest ancestor ScrollViewer with FindParent. Most
 * of them then hand a position function to _TryScroll, which checks the viewer, the window and
 * ScrollableHeight before asking for a target. _AnimateScroll then runs a Storyboard from the
 * current offset to that target. The Dispatcher variants queue this work with BeginInvoke, so
 * positions are read when the dispatcher runs it. The DataContext helpers skip the action,
 * optionally logging, when the context is null or of another type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using valviRel.UI.Behaviours;
using Serilog;

namespace valviRel.UI
{
    public static class UIHelpers
    {
        #region Remove Event Registrations

        /// <summary>
        /// Removes the handlers that the element's internal handler store reports for routedEvent,
        /// using reflection because neither the store nor its lookup method is public; handlers for
        /// other routed events stay attached.
        /// </summary>
        public static void RemoveRoutedEventHandlers(this UIElement element, RoutedEvent routedEvent)
        {
            // Get the EventHandlersStore instance which holds event handlers for the specified element.
            // The EventHandlersStore class is declared as internal.
            var eventHandlersStoreProperty = typeof(UIElement).GetProperty(
                "EventHandlersStore", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            object eventHandlersStore = eventHandlersStoreProperty.GetValue(element, null);

            // If there are no event handlers currently attached to the element, eventHandlersStore is
            // null and there is no need to proceed any further
            if (eventHandlersStore == null) return;

            // Invoke the GetRoutedEventHandlers method on the EventHandlersStore instance
            // for getting an array of the subscribed event handlers.
            var invocationResult = (RoutedEventHandlerInfo[]) eventHandlersStore.GetType().GetMethod(
                    "GetRoutedEventHandlers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Invoke(eventHandlersStore, new object[] {routedEvent});

            if (invocationResult == null) return;

            foreach (var routedEventHandler in invocationResult)
            {
                element.RemoveHandler(routedEvent, routedEventHandler.Handler);
            }
        }

        #endregion

        /// <summary>
        /// Default length for every scroll animation here: 600 ms, of which the last 20%, or 120
        /// ms, decelerates under the ratio set in _AnimateScroll.
        /// </summary>
        private const int _defaultScrollDurationMilliSeconds = 600;

        /// <summary>
        /// Does nothing when the element is null, has no ScrollViewer ancestor, is not inside a
        /// Window, or its top already lies between the viewer's top and centre.
        /// </summary>
        public static void TryScrollToCenter(FrameworkElement element, int durationMilliseconds = _defaultScrollDurationMilliSeconds)
        {
            if (element == null)
            {
                return;
            }

            var scrollViewer  = FindParent<ScrollViewer>(element);
            _TryScrollToCenter(scrollViewer, element, durationMilliseconds);
        }

        /// <summary>
        /// A null control means nothing is queued; the position is computed only when the
        /// dispatcher runs the callback.
        /// </summary>
        public static void DispatcherInvokeScrollElementToTop(this UserControl control, FrameworkElement element, int durationMilliseconds = _defaultScrollDurationMilliSeconds)
        {
            control?.Dispatcher.BeginInvoke(() =>
            {
                var scrollViewer = FindParent<ScrollViewer>(element);
                _TryScroll(scrollViewer, element, durationMilliseconds, _ => {
                    // TranslatePoint gives the top relative to the viewport, and adding the
                    // current offset makes it a content offset. For example, 50 below the viewport
                    // top at offset 120 gives a target of 170. This lambda runs only after
                    // _TryScroll has checked that scrollViewer is not null.
                    var currentOffset = scrollViewer.VerticalOffset;
                    return element.TranslatePoint(new Point(0, 0), scrollViewer).Y + currentOffset;
                });
            });
        }
        
        public static void DispatcherInvokeScrollElementSoBottomInView(this UserControl control, FrameworkElement element, int durationMilliseconds = _defaultScrollDurationMilliSeconds)
        {
            control?.Dispatcher.BeginInvoke(() =>
            {
                var scrollViewer  = FindParent<ScrollViewer>(element);
                _TryScroll(scrollViewer, element, durationMilliseconds, _ => {
                    
                    var currentOffset = scrollViewer.VerticalOffset;
                    var elementTop = element.TranslatePoint(new Point(0, 0), scrollViewer).Y + currentOffset;
                    // This value is positive when the element is taller than the viewer, and the
                    // target then moves down by the overflow so the bottoms line up. For example,
                    // an element 500 high in a viewer 300 high, with its content top at 1000,
                    // gives 1200. An element that fits is scrolled to its top.
                    var amountScrollViewerIsOutOfView = element.ActualHeight - scrollViewer.ActualHeight;
                    return amountScrollViewerIsOutOfView > 0 ? elementTop + amountScrollViewerIsOutOfView : elementTop;
                });
            });
        }

        /// <summary>
        /// The target is ScrollableHeight, the largest vertical offset; this helper bypasses
        /// _TryScroll, so it skips the window and ScrollableHeight checks.
        /// </summary>
        public static void DispatcherInvokeScrollToBottom(this UserControl control, FrameworkElement element, int durationMilliseconds = _defaultScrollDurationMilliSeconds)
        {
            control?.Dispatcher.BeginInvoke(() =>
            {
                var scrollViewer = FindParent<ScrollViewer>(element);
                if (scrollViewer == null) return;

                _AnimateScroll(scrollViewer, scrollViewer.ScrollableHeight, durationMilliseconds); 
            });
        }

        private static void _TryScrollToCenter(ScrollViewer scrollViewer, FrameworkElement element, int durationMilliseconds)
        {
            _TryScroll(scrollViewer, element, durationMilliseconds, parentWindow => {
                var elementTop = element.TranslatePoint(new Point(0, 0), parentWindow).Y;
                var scrollViewerTop = scrollViewer.TranslatePoint(new Point(0, 0), parentWindow).Y;
                var scrollViewerCenter = scrollViewerTop + scrollViewer.ActualHeight / 2;
                // Both tops are in window coordinates; a top in the upper half of the viewer
                // counts as already in view, and returning null tells _TryScroll not to animate.
                var isElementAboveCenter = elementTop >= scrollViewerTop && elementTop <= scrollViewerCenter; 
                if (isElementAboveCenter) return null; //Already in view so don't do anything

                var currentOffset = scrollViewer.VerticalOffset;
                var halfWindowSize = parentWindow.ActualHeight / 2;
                var halfElementSize = element.ActualHeight / 2;
                // The target centres on the window's height, not the viewer's. For example,
                // element top 900, window height 800, element height 100 and offset 200 give 900 -
                // 400 + 50 + 200 = 750.
                return elementTop - halfWindowSize + halfElementSize + currentOffset;
            });
        }
        
        /// <summary>
        /// This is the guard shared by the position-based scrolls. The window is passed to
        /// fnGetScrollPosition as a coordinate frame, and a null result from it cancels the
        /// animation.
        /// </summary>
        private static void _TryScroll(ScrollViewer scrollViewer, FrameworkElement element, int durationMilliseconds, Func<Window, double?> fnGetScrollPosition)
        {
            if (element == null || scrollViewer == null) {
                return;
            }
                
            var parentWindow = Window.GetWindow(element);

            if (parentWindow == null) {
                return;
            }

            if (scrollViewer.ScrollableHeight <= 0) {
                // Can't scroll if not enough content in the scrollViewer
                return;
            }
                
            var scrollTo = fnGetScrollPosition.Invoke(parentWindow);
            if (scrollTo != null) _AnimateScroll(scrollViewer, scrollTo.Value, durationMilliseconds);
        }

        /// <summary>
        /// The control is only the extension target and is not used; the scroll goes straight to
        /// the given offset.
        /// </summary>
        public static void AnimateScroll(this UserControl control, ScrollViewer scrollViewer, double scrollToValue, int durationMilliseconds = _defaultScrollDurationMilliSeconds)
        {
            _AnimateScroll(scrollViewer, scrollToValue, durationMilliseconds);
        }

        /**
         * 
         *  Ref: https://stackoverflow.com/questions/13849320/scrollviewer-scrolloffsets-to-animate-smooth-scrolling
         */
        private static void _AnimateScroll(ScrollViewer scrollViewer, double scrollToValue, int durationMilliseconds)
        {
            // Because the animation starts from the current offset, a call made during a running
            // animation begins from wherever the viewer is at that moment.
            var doubleAnimation = new DoubleAnimation
            {
                From = scrollViewer.VerticalOffset,
                To = scrollToValue,
                DecelerationRatio = 0.2,
                Duration = TimeSpan.FromMilliseconds(durationMilliseconds)
            };

            var storyboard = new Storyboard();    
            storyboard.Children.Add(doubleAnimation);
            Storyboard.SetTarget(doubleAnimation, scrollViewer);
            // ScrollViewer.VerticalOffset is read-only, so the animation targets the attached
            // ScrollViewerBehaviour.VerticalOffset property instead; each call builds and begins a
            // new Storyboard.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(ScrollViewerBehaviour.VerticalOffsetProperty));
            storyboard.Begin();
        }

        /// <summary>
        /// Recurses up visual tree to find parent with corresponding name
        /// </summary>
        /// <returns>Parent that matches name (null if none match)</returns>
        public static T FindParentByName<T>(this DependencyObject child, string name) where T : FrameworkElement
        {
            // Only ancestors of type T are tested against the name; the child itself is never
            // tested.
            return _FindParent<T>(ref child, element => element.Name == name);
        }
    
        /// <summary>
        /// Recurses up visual tree to find parent with corresponding type
        /// </summary>
        /// <returns>Parent that matches type (null if none match)</returns>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return _FindParent<T>(ref child, _ => true);
        }

        /// <summary>
        /// Climbs with VisualTreeHelper.GetParent from the child's parent and returns the first T
        /// that passes parentMatches, or null at the root. Reassigning the ref parameter changes
        /// only the caller's own parameter variable.
        /// </summary>
        private static T _FindParent<T>(ref DependencyObject child, Func<T, bool> parentMatches) where T : DependencyObject
        {
            if (child == null) {
                return null;
            }

            while (true) {
                // GetParent expects a Visual or Visual3D, so a non-visual child such as a
                // ContentElement makes it throw.
                var parentObject = VisualTreeHelper.GetParent(child);
                if (parentObject == null) {
                    return null;
                }

                if (parentObject is T parent && parentMatches(parent)) {
                    return parent;
                }

                child = parentObject;
            }
        }

        /// <summary>
        /// Will depth-first search all children looking for the first child of type T (optionally matching fnFilter)
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject parent, Func<T, bool> fnFilter = null) where T : DependencyObject
        {
            // Returns the first match in depth-first order, or null. Only a T that passes the
            // filter stops its level, so later siblings and descendants of other T are still searched.
            var filter = fnFilter ?? (x => true);
            return FindChildren(parent, filter, filter).FirstOrDefault();
        }
        
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            // Collects every T descendant with no early stop.
            return FindChildren<T>(parent, x => true, _ => false);
        }

        /// <summary>
        /// Searches depth-first in pre-order and recurses into every child, whether or not it is a
        /// T. When shouldStopAfter holds for a T, this level returns at once, skipping that child's
        /// descendants and its later siblings. The calling level then continues with its own
        /// remaining children.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent, Func<T, bool> filter, Func<T, bool> shouldStopAfter) where T : DependencyObject
        {
            if (parent == null) return Enumerable.Empty<T>();

            var foundChildren = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    if (filter(typedChild))
                    {
                        foundChildren.Add(typedChild);
                    }

                    if (shouldStopAfter(typedChild))
                    {
                        return foundChildren;
                    }
                }

                // Descendants are appended after their parent, so children A (with child A1) and B
                // yield A, A1, B.
                foundChildren.AddRange(FindChildren(child, filter, shouldStopAfter));
            }
            return foundChildren;
        }

        #region Data Context

        /**
         * Some views share one view model but have discrepancies in their views (think message header)
         */
        public static void WithDataContextOf<T>(this FrameworkElement element, Action<T> action)
            where T : class
        {
            // This overload always logs failures.
            element.WithDataContextOf(action, true);
        }

        public static void WithDataContextOf<T>(this FrameworkElement element, Action<T> action, bool logIfFails)
            where T : class
        {
            WithDataContextOf(element?.DataContext, action, logIfFails);
        }

        /// <summary>
        /// A null element reaches this method as a null context through the element?.DataContext
        /// call above. Failures are logged at error level only when logIfFails is set; otherwise
        /// they are ignored.
        /// </summary>
        public static void WithDataContextOf<T>(object dataContext, Action<T> action, bool logIfFails)
            where T : class
        {
            if (dataContext == null) {
                if (logIfFails) Log.Error($"Null Data Context (would try cast to '{typeof(T)}')");
                return;
            }
            if (!(dataContext is T t)) {
                if (logIfFails) Log.Error($"Could not cast Data Context from '{dataContext?.GetType()}' to '{typeof(T)}'");
                return;
            }
            action(t);
        }
        #endregion

        public static string WithContentOrNull(this string text)
        {
            // Returns null when StringExtensions.IsNullEmptyOrWhiteSpace reports true for text,
            // and the same string otherwise.
            return Valvirel.Library.Extensions.StringExtensions.IsNullEmptyOrWhiteSpace(text) ? null : text;
        }
        
        #region Async

        public static System.Threading.Tasks.Task WithDataContextOfAsync<T>(this FrameworkElement element, Func<T, System.Threading.Tasks.Task> action, bool logIfFails)
            where T : class
        {
            return WithDataContextOfAsync(element?.DataContext, action, logIfFails);
        }

        /// <summary>
        /// On failure it returns an already completed Task, so callers can await in every case. On
        /// success it returns the action's own Task without awaiting it.
        /// </summary>
        public static System.Threading.Tasks.Task WithDataContextOfAsync<T>(object dataContext, Func<T, System.Threading.Tasks.Task> action, bool logIfFails)
            where T : class
        {
            if (dataContext == null) {
                if (logIfFails) Log.Error($"Null Data Context (would try cast to '{typeof(T)}')");
                return System.Threading.Tasks.Task.CompletedTask;
            }
            if (!(dataContext is T t)) {
                if (logIfFails) Log.Error($"Could not cast Data Context from '{dataContext?.GetType()}' to '{typeof(T)}'");
                return System.Threading.Tasks.Task.CompletedTask;
            }
            return action(t);
        }

        #endregion

    }

    public static class UITabHelpers
    {
        /// <summary>
        /// On each SelectionChanged, the selected tab gets a bottom border 3 wide in the accent
        /// brush and every other tab gets width 0 in the grey brush. Left, top and right widths are
        /// kept. Nothing is applied before the first change, and Cast throws if any item is not a
        /// TabItem.
        /// </summary>
        public static void OnSelectionChangeBorder(TabControl tabControl)
        {
            tabControl.SelectionChanged += (e, args) => {
                var list = tabControl.Items.Cast<TabItem>().ToArray();

                foreach (var tab in list) {
                    var width = tab.IsSelected ? 3 : 0;
                    var cur = tab.BorderThickness; 
                    tab.BorderThickness = new Thickness(cur.Left, cur.Top, cur.Right, width);
                    var colour = tab.IsSelected ? BrushesHelper.AccentColourBrush : BrushesHelper.GreyScale.Metal;
                    tab.BorderBrush = colour;
                }
            };
        }
    }
}
