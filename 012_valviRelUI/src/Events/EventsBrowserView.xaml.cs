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
        /// <summary>
        /// Keeps the events list scrolled to its newest entry, both when the data context is set
        /// and on every change to Events.
        /// </summary>
        public EventsBrowserView()
        {
            InitializeComponent();

            IDisposable dispose = null;

            DataContextChanged += (sender, args) =>
                this.WithDataContextOf<EventsBrowserViewModel>(model =>
                    {
                        Scroll.ScrollToBottom();

                        // Only the current model's Events drives scrolling. The previous
                        // subscription is dropped first, and the rest on unload.
                        dispose?.Dispose();
                        dispose = model.Events
                            .ToObservableChanges()
                            .Subscribe(_ =>
                                Scroll.ScrollToBottom()
                            );
                    }
                );

            Unloaded += (sender, args) => dispose?.Dispose();


        }
    }
}
