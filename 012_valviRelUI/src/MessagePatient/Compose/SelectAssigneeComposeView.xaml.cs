/*
 * Code-behind for a WPF control that picks an assignee while composing a patient message, managing
 * a search popup, its list and the keys and clicks around them. Every event subscription goes
 * through one TrackedObservables instance: the control's own key handler and list mouse handler in
 * OnApplyTemplate, and the parent ContentControl, list resize, parent Window, layout and popup
 * handlers in _Loaded. Return goes to _OpenMessageTemplateSelector, which acts only while
 * CurrentAssignee is visible; Tab and Escape close the popup and hide the search box. The view
 * model is read from DataContext, and the handlers that use _GetViewModel skip their work when no
 * SelectAssigneeViewModel is set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Interaction logic for SelectAssigneeComposeView.xaml
    /// </summary>
    public partial class SelectAssigneeComposeView : UserControl
    {
        /// <summary>
        /// Holds the subscriptions made in OnApplyTemplate and _Loaded; the constructor passes it
        /// to RegisterOnLoaded and BindDisposeOnUnloaded for this control.
        /// </summary>
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();

        public SelectAssigneeComposeView()
        {
            InitializeComponent();

            // The ancestor lookups in _Loaded need the control to sit under its parents, so that
            // wiring waits for the loaded event.
            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this, null);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                addHandler: h => PreviewKeyDown += h,
                removeHandler: h => PreviewKeyDown -= h,
                fnSubscribe: e => _OnPreviewKeyDown(e.EventArgs) 
            );

            // A preview event, so AutoCompleteTextBoxHelpers.SelectItem sees the press before the
            // ListBox handles the click itself.
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                addHandler: h => AssigneeList.PreviewMouseDown += h,
                removeHandler: h => AssigneeList.PreviewMouseDown -= h,
                fnSubscribe: e => ItemList_MouseDown(e.EventArgs, AssigneeList)
            );
        }

        private void _Loaded()
        {
            // Nearest ContentControl ancestor; a press anywhere inside it, not just on this
            // control, tries to open the message template selector.
            var contentControl = this.FindParent<ContentControl>();

            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                addHandler: h => contentControl.PreviewKeyDown += h,
                removeHandler: h => contentControl.PreviewKeyDown -= h,
                fnSubscribe: e => _OnPreviewKeyDown(e.EventArgs)
            );
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                addHandler: h => contentControl.PreviewMouseDown += h,
                removeHandler: h => contentControl.PreviewMouseDown -= h,
                fnSubscribe: e => _OpenMessageTemplateSelector()
            );
            // After the list resizes, it scrolls back to its first item when there is one; an
            // empty list is left alone.
            _trackedObservables.SubscribeAndRegister<SizeChangedEventHandler, SizeChangedEventArgs>(
                addHandler: h => AssigneeList.SizeChanged += h,
                removeHandler: h => AssigneeList.SizeChanged -= h,
                fnSubscribe: e =>
                {
                    if (AssigneeList.Items.Count > 0)
                    {
                        AssigneeList.ScrollIntoView(AssigneeList.Items[0]);
                    }
                }
            );
            // The remaining wiring needs a hosting Window; without one, hiding on outside clicks,
            // popup docking, width syncing and wheel and key handling are all skipped.
            var window = this.FindParent<Window>();
            if (window == null)
            {
                return;
            }

            // A press anywhere in the window outside SearchBox hides the search box through the
            // view model.
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                addHandler: h => window.PreviewMouseDown += h,
                removeHandler: h => window.PreviewMouseDown -= h,
                fnSubscribe: e =>
                {
                    if (!SearchBox.IsMouseOver)
                    {
                        this.WithDataContextOf((ISelectAssigneeViewModel model) => model.IsSearchBoxVisible = false);
                    }
                }
            );
            ViewHelpers.DockPopupToWindow(SearchBox, _trackedObservables);

            // On every layout pass, the popup width follows the "Assignee" border above
            // "AssigneeBorder", minus 2, but never below PopupMinWidth. With ActualWidth 300 it
            // becomes 298; if PopupMinWidth is 320, it stays 320.
            _trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(
                addHandler: h => LayoutUpdated += h,
                removeHandler: h => LayoutUpdated -= h,
                fnSubscribe: _ =>
                {
                    var viewModel = _GetViewModel();
                    if (viewModel != null)
                    {
                        var assigneeBorder = this.FindParentByName<Border>("AssigneeBorder");
                        if (assigneeBorder != null)
                        {
                            var assigneeWindow = assigneeBorder.FindParentByName<Border>("Assignee");
                            if (assigneeWindow != null)
                            {
                                viewModel.SearchBox.PopupWidth = Math.Max(viewModel.SearchBox.PopupMinWidth, assigneeWindow.ActualWidth - 2);
                            }
                        }
                    }
                }
            );
            
            // A mouse over SearchBox or TextBox counts as inside the popup area, and _ClosePopup
            // is passed in as the close action.
            ViewHelpers.ParentWindowPopupHandler(
                target: this,
                trackedObservables: _trackedObservables,
                popup: SearchBox,
                fnIsMouseOverTargetArea: () => SearchBox.IsMouseOver || TextBox.IsMouseOver,
                fnClosePopup: _ClosePopup,
                fnCustomWindowHandling: (wind, pop) =>
                {
                    // While the popup is open, a wheel event outside it is marked handled, so
                    // elements behind the popup do not get the scroll.
                    _trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(
                        addHandler: h => wind.PreviewMouseWheel += h,
                        removeHandler: h => wind.PreviewMouseWheel -= h,
                        fnSubscribe: e =>
                        {
                            if (pop.IsOpen && !pop.IsMouseOver)
                            {
                                e.EventArgs.Handled = true;
                            }
                        }
                    );
                    // Keys pressed at window level reach _OnPreviewKeyDown only while the popup is
                    // open.
                    _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                        addHandler: h => wind.PreviewKeyDown += h,
                        removeHandler: h => wind.PreviewKeyDown -= h,
                        fnSubscribe: e =>
                        {
                            if (pop.IsOpen)
                            {
                                _OnPreviewKeyDown(e.EventArgs);
                            }
                        }
                    );
                }
            );
        }
        
        /// <summary>
        /// Closes the search popup, then hides the search box; both steps are skipped when
        /// DataContext holds no SelectAssigneeViewModel.
        /// </summary>
        private void _ClosePopup()
        {
            var vm =_GetViewModel();
            vm?.SearchBox?.ClosePopup();
            if (vm != null)
            {
                vm.IsSearchBoxVisible = false;
            }
        }

        /// <summary>
        /// Returns null when DataContext is unset or of another type, which is why callers use
        /// null-conditional access.
        /// </summary>
        private SelectAssigneeViewModel _GetViewModel() => DataContext as SelectAssigneeViewModel;

        /// <summary>
        /// Records the selector as opened, then passes the search box view model to a helper that
        /// forces the popup open; the helper gets null if there is no view model.
        /// </summary>
        private void SearchBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            _composeTracker.TrackOpenedAssigneeSelector();
            AutoCompleteTextBoxHelpers.OnFocusForcePopupOpen(_GetViewModel()?.SearchBox);
        }

        private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _composeTracker.TrackOpenedAssigneeSelector();
            AutoCompleteTextBoxHelpers.SearchBox_OnPreviewMouseDown(_GetViewModel()?.SearchBox);
        }

        /// <summary>
        /// The selection is tracked and EnterCommand runs only when SelectItem reports success.
        /// </summary>
        private void ItemList_MouseDown(MouseButtonEventArgs e, ListBox itemList)
        {
            if (!AutoCompleteTextBoxHelpers.SelectItem(e, itemList))
            {
                return;
            }

            _composeTracker.TrackSelectedAssignee();
            _GetViewModel()?.SearchBox.EnterCommand.Execute(null);
        }

        /// <summary>
        /// Other keys pass through unchanged, and none of these cases marks the event handled.
        /// </summary>
        private void _OnPreviewKeyDown(KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Return:
                    _OpenMessageTemplateSelector();
                    break;
                case Key.Tab:
                case Key.Escape:
                    _ClosePopup();
                    break;
            }
        }
        
        private void _OpenMessageTemplateSelector()
        {
            if (CurrentAssignee.IsVisible)
            {
                this.WithDataContextOf((ISelectAssigneeViewModel model) => model.OnSelectedItemClicked());
            }
        }

        /// <summary>
        /// Marks a mouse-up in the popup as handled so it does not bubble further up.
        /// </summary>
        private void Popup_OnMouseUp(object sender, MouseButtonEventArgs e) => e.Handled = true;
    }
}
