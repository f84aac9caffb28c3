/*
 * Wires the organisation dropdown's popup to its window and toggles it from a mouse click through
 * the view model found in DataContext. Once the control is loaded, the popup is docked to the
 * window and handed a mouse-over test and a close action. While the popup is open and the pointer
 * is outside it, the window's wheel scrolling is blocked. Each toggle is reported to analytics
 * with the state it is about to enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;
using ReactiveUI;

namespace valviRel.UI.OrganisationDropdownSelector
{
    public partial class OrganisationDropdownSelectorView : UserControl
    {
        public OrganisationDropdownSelectorView()
        {
            InitializeComponent();
            // Popup wiring waits for the Loaded event, because the parent window the handlers
            // attach to is only reachable once the control is in the visual tree.
            _trackedObservables.RegisterOnLoaded(this, _Loaded);
        }
        
        private void _Loaded()
        {
            Popup.DockPopupToWindow(_trackedObservables);
            // Counts the pointer as inside when it is over either the popup or the
            // current-selection display, so moving between them does not count as leaving.
            this.ParentWindowPopupHandler(_trackedObservables, Popup, () => Popup.IsMouseOver || CurrentDisplay.IsMouseOver, _ClosePopup,
              (wind, pop) =>
              {
                  _trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(e =>
                    {
                        wind.PreviewMouseWheel += e;
                    }, e =>
                    {
                        wind.PreviewMouseWheel -= e;
                    }, e =>
                    {
                        // PreviewMouseWheel tunnels down from the window, so marking it handled
                        // here stops the wheel from scrolling content behind an open popup while
                        // still letting the popup itself scroll.
                        if (pop.IsOpen && !pop.IsMouseOver)
                        {
                            e.EventArgs.Handled = true;
                        }

                    });
              });
        }

        private IOrganisationDropdownSelectorViewModel _GetViewModel() => DataContext as IOrganisationDropdownSelectorViewModel;

        private void _ClosePopup() => _GetViewModel()?.ClosePopup();

        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread(); 

        private void TriggerPopup(object sender, MouseButtonEventArgs e)
        {
            var viewModel = _GetViewModel();
            // Reports the state being switched to, which is the negation of the value before the
            // toggle on the next line.
            _tracker.TrackSelectedOrgDropdown(AnalyticPropertyValue.AppOrigin.chain_bottomLeft, !viewModel.IsPopupOpen);
            viewModel.IsPopupOpen = !viewModel.IsPopupOpen;
        }
    }
}
