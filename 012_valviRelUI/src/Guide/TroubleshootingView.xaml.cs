/*
 * Keeps the ResolutionSteps list scrolled to its end: each time the list changes size, the view
 * asks the dispatcher to scroll it to the bottom.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Guide
{
    /// <summary>
    /// Interaction logic for TroubleshootingView.xaml
    /// </summary>
    public partial class TroubleshootingView : UserControl
    {
        public TroubleshootingView()
        {
            InitializeComponent();

            var trackedEvents = new TrackedObservables();
            trackedEvents.SubscribeAndRegister<SizeChangedEventHandler, SizeChangedEventArgs>(
                h => ResolutionSteps.SizeChanged += h,
                h => ResolutionSteps.SizeChanged -= h,
                _ => _ScrollToBottom());

            // The tracker holds the add and remove handlers, so unloading the control detaches the
            // size-change handler.
            trackedEvents.BindDisposeOnUnloaded(this);
        }

        private void _ScrollToBottom()
        {
            this.DispatcherInvokeScrollToBottom(ResolutionSteps, 600);
        }
    }
}
