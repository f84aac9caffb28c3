/*
 * Binds WPF element events and WebView2 control events to a TrackedObservables instance. Each
 * method passes matching add and remove delegates, so the tracked subscription can later detach
 * from the event it attached to. The data-context and navigation-starting bindings use the async
 * subscribe form with an explicit scheduler. The initialization, navigation-completed and
 * content-loading bindings use the synchronous form and pass no scheduler. Callbacks receive the
 * sender and arguments unpacked from the event pattern, except data-context change and content
 * loading, which pass nothing.
 */
namespace valviRel.UI.Webviews
{
    using System;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Threading.Tasks;
    using System.Windows;
    using Valvirel.Library.Extensions;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;

    public static class TrackedObservableExtensionsForWebview
    {
        public static void RegisterOnDataContextChanged(this TrackedObservables tracked, FrameworkElement element, Func<Task> onDataContextChanged)
        {
            // DispatcherScheduler.Current is read when this method runs, so the callback is
            // scheduled on the dispatcher of the thread that registers it. The event arguments are
            // discarded.
            tracked.SubscribeAsyncAndRegister<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                addHandler: e =>
                {
                    element.DataContextChanged += e;
                },
                removeHandler: e => element.DataContextChanged -= e,
                fnSubscribeAsync: async _ => await onDataContextChanged(),
                scheduler: DispatcherScheduler.Current);
        }

        public static void RegisterWebViewInitializationCompleted(this TrackedObservables tracked,
            WebView2 webView, Action<object, CoreWebView2InitializationCompletedEventArgs> onInitializationCompleted)
        {
            // Unlike the async registrations, no scheduler is passed here. The callback gets the
            // sender and the initialization result arguments separately.
            tracked.SubscribeAndRegister<EventHandler<CoreWebView2InitializationCompletedEventArgs>,
                CoreWebView2InitializationCompletedEventArgs>(
                addHandler: e => webView.CoreWebView2InitializationCompleted += e,
                removeHandler: e => webView.CoreWebView2InitializationCompleted -= e,
                fnSubscribe: eventPattern => onInitializationCompleted(eventPattern.Sender, eventPattern.EventArgs)
            );
        }

        public static void RegisterWebViewNavigationCompleted(this TrackedObservables tracked,
            WebView2 webView, Action<object, CoreWebView2NavigationCompletedEventArgs> onNavigationCompleted)
        {
            tracked.SubscribeAndRegister<EventHandler<CoreWebView2NavigationCompletedEventArgs>,
                CoreWebView2NavigationCompletedEventArgs>(
                addHandler: e => webView.NavigationCompleted += e,
                removeHandler: e => webView.NavigationCompleted -= e,
                fnSubscribe: eventPattern => onNavigationCompleted(eventPattern.Sender, eventPattern.EventArgs)
            );
        }

        /// <summary>
        /// The caller chooses the scheduler. The callback's task is awaited inside the
        /// subscription, so async work started at navigation start is awaited there.
        /// </summary>
        public static void RegisterWebViewNavigationStarting(this TrackedObservables tracked,
            WebView2 webView, Func<object, CoreWebView2NavigationStartingEventArgs, Task> onNavigationStarting,
            IScheduler scheduler)
        {
            tracked.SubscribeAsyncAndRegister<EventHandler<CoreWebView2NavigationStartingEventArgs>,
                CoreWebView2NavigationStartingEventArgs>(
                addHandler: e => webView.NavigationStarting += e,
                removeHandler: e => webView.NavigationStarting -= e,
                fnSubscribeAsync: async eventPattern => await onNavigationStarting(eventPattern.Sender, eventPattern.EventArgs),
                scheduler: scheduler
            );
        }

        public static void RegisterWebViewContentLoading(this TrackedObservables tracked,
            WebView2 webView, Action onContentLoading)
        {
            // The content-loading arguments are dropped, so the callback only learns that loading
            // began.
            tracked.SubscribeAndRegister<EventHandler<CoreWebView2ContentLoadingEventArgs>,
                CoreWebView2ContentLoadingEventArgs>(
                addHandler: e => webView.ContentLoading += e,
                removeHandler: e => webView.ContentLoading -= e,
                fnSubscribe: eventPattern => onContentLoading()
            );
        }
    }
}
