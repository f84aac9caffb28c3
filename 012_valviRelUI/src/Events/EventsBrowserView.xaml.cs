/*
 * Keeps the events scroll view pinned to its bottom. Whenever the view is loaded or gets an
 * EventsBrowserViewModel as data context, it scrolls down and subscribes to changes of the model's
 * Events, so each change scrolls again. One subscription is held at a time and released on unload.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Events
{
    public partial class EventsBrowserView
    {
        public EventsBrowserView()
        {
            InitializeComponent();

            IDisposable dispose = null;

            Action<EventsBrowserViewModel> attach = model =>
                    {
                        Scroll.ScrollToBottom();

                        // Loaded and DataContextChanged can both attach, so the previous
                        // subscription is disposed first to keep only one alive.
                        dispose?.Dispose();
                        dispose = model.Events
                            .ToObservableChanges()
                            .Subscribe(_ =>
                                Scroll.ScrollToBottom()
                            );
                    };

            DataContextChanged += (sender, args) =>
                this.WithDataContextOf<EventsBrowserViewModel>(attach);

            Loaded += (sender, args) =>
                this.WithDataContextOf<EventsBrowserViewModel>(attach);

            Unloaded += (sender, args) => dispose?.Dispose();


        }
    }
}
