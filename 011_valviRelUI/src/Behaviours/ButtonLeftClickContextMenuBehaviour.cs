/*
 * Makes a button's context menu open on left click instead of right click. On load, the menu is
 * taken from the button and stored in a field. The button's own ContextMenu is then cleared, so
 * right click no longer shows it. Each click toggles the stored menu open or closed below the
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace valviRel.UI.Behaviours
{
    public class ButtonLeftClickContextMenuBehaviour : BehaviourBase<ButtonBase>
    {
        private ContextMenu _manualContextMenu;

        protected override void OnSetup()
        {
            // Passing true subscribes even to clicks already marked handled, so the toggle still
            // runs.
            AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(_OnButtonClick), true);

            // The menu is captured only on the first load. On later loads the button's ContextMenu
            // is already null, and the stored menu must be kept.
            if (_manualContextMenu == null)
            {
                _manualContextMenu = AssociatedObject.ContextMenu;
            }
            AssociatedObject.ContextMenu = null;

            if (_manualContextMenu != null)
            {
                _manualContextMenu.PlacementTarget = AssociatedObject;
                _manualContextMenu.Placement = PlacementMode.Bottom;
                _manualContextMenu.StaysOpen = false;
            }
        }

        protected override void OnCleanup()
        {
            // A new delegate over the same instance method compares equal, so this removes the
            // handler added in OnSetup.
            AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(_OnButtonClick));
        }

        private void _OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_manualContextMenu == null) return;

            // A click while the menu is open closes it rather than reopening it.
            if (_manualContextMenu.IsOpen)
            {
                _manualContextMenu.IsOpen = false;
                return;
            }

            // PlacementTarget is set again before each opening so the menu anchors to the button.
            _manualContextMenu.PlacementTarget = AssociatedObject;
            _manualContextMenu.IsOpen = true;
        }

    }
}
