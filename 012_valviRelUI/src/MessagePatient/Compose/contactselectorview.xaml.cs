/*
 * Connects a contact selector's popup to its window and view model. Once the control loads, it
 * docks the popup to the window, closes it on outside clicks, and sets the view model's popup
 * width to the main bar's width on every layout pass. All subscriptions go into one tracked set
 * that is disposed when the control unloads.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Chain;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class ContactSelectorView
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public ContactSelectorView()
        {
            InitializeComponent();

            _trackedObservables.RegisterOnLoaded(this, _OnLoaded);

            // On unload, the tracked subscriptions are disposed and _ClosePopup is passed in, so
            // the popup is not left expanded.
            _trackedObservables.BindDisposeOnUnloaded(this, _ClosePopup);
        }

        private void _OnLoaded()
        {
            ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);
            ViewHelpers.ParentWindowPopupHandler(
                this,
                _trackedObservables,
                Popup,
                () => TogglePopupButton.IsMouseOver,
                _ClosePopup,
                (_, __) => { });

            _trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(
                e => LayoutUpdated += e,
                e => LayoutUpdated -= e,
                _ =>
                {
                    var vm = _GetViewModel();

                    // The data context may be missing or of another type, so the width update is
                    // skipped instead of failing.
                    if (vm != null)
                    {
                        vm.PopupWidth = MainBarBorder.ActualWidth;
                    }
                });
        }

        private void _ClosePopup()
        {
            UIHelpers.WithDataContextOf<ContactSelectorViewModel>(this, vm => vm.IsExpanded = false);
        }

        private IContactSelectorViewModel _GetViewModel() => DataContext as IContactSelectorViewModel;

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIHelpers.WithDataContextOf<ContactSelectorViewModel>(this,
                vm =>
                {
                    vm.OnFixedItemClick.Execute(null);
                    // Marking the event handled stops the click from travelling further after the
                    // fixed-item command runs. logIfFails is false, so a missing view model is
                    // ignored without logging.
                    e.Handled = true;
                }, logIfFails:false); 
        }
    }
}
