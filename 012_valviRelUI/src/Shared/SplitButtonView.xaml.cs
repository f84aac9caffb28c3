using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

using valviRel.UI.Annotations;
using Valvirel.Library.Extensions;
using valviRel.UI;

namespace valviRel.UI.Shared
{

    public partial class SplitButtonView : UserControl
    {

        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        /// <summary>
        /// Action that is called when the dropdown button is clicked. <br/>
        /// 
        /// <p>
        /// This Action allows the parent consumer to hook into the Split Buttons viewing lifecycle. <br/>
        /// </p>
        /// 
        /// </summary>
        public Action OnToggleDropdownButtonClicked { get; set; }

        public SplitButtonView()
        {
            InitializeComponent();

            /*
             * We need to hook into some lifecycle events to handle some additional presentation work.
             * This is because when using a popup with a UserControl, mouse events are not propagated
             * down to the UserControl or Window and so we break the UX in cases where we want
             * to close the popup when we click outside of the popup, such as clicking the button that
             * anchors the Split Button / toggles the popup.
             */
            _trackedObservables.RegisterOnLoaded(this, _OnLoaded);
            // Closing on unload leaves IsDropdownOpen false once the control is removed.
            _trackedObservables.BindDisposeOnUnloaded(this, _ClosePopup);
        }

        /// <summary>
        /// Mouse over the toggle button or the menu counts as inside the popup. A click there is
        /// left to the toggle command or the menu rather than closing the popup first.
        /// </summary>
        private void _OnLoaded()
        {
            // hack to workaround split button dropdown staying open after moving the window
            this.ParentWindowPopupHandler(
                _trackedObservables,
                this.SplitButtonPopup,
                () => this.ExpandDropDownButton.IsMouseOver || this.SplitButtonDropDownMenu.IsMouseOver,
                _ClosePopup,
                Actions.Empty // prevents default behaviour of parent popups being closed when popup method called
            );
        }


        /// <summary>
        /// The Popup's IsOpen is bound to IsDropdownOpen, so closing goes through the view model
        /// rather than the Popup itself.
        /// </summary>
        private void _ClosePopup()
        {
            this.WithDataContextOf<SplitButtonViewModel>(vm => vm.IsDropdownOpen = false);
        }

        private void SplitButtonDropDownMenu_MenuItemClicked(object sender, DropDownMenuItemClickedEventArgs e)
        {
            if (e.OriginalSource is DropDownMenuItem menuItem)
            {
                // Only clicks from a DropDownMenuItem are marked handled and stop routing; others
                // pass on untouched. Selecting here also runs the item's actions.
                e.Handled = true;

                this.WithDataContextOf<SplitButtonViewModel>(vm => vm.UpdateSelectedItem(menuItem.Id));
                _ClosePopup();
            }
        }

        private void ExpandDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs in addition to ToggleDropdownCommand; a null hook is skipped.
            OnToggleDropdownButtonClicked?.Invoke();
        }
    }
}
