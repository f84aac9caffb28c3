/*
 * A templated WPF control holding a heading, an immutable list of DropDownMenuItem objects and a
 * CanDisplaySelectedItem flag, whose look comes from a theme style keyed on this type through the
 * overridden default style key. It exposes MenuItemClicked by attaching handlers for the click
 * routed event that the items raise, so a click on any item inside the menu reaches code that
 * subscribes only to the menu.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    public class DropDownMenu : Control
    {
        static DropDownMenu() => DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownMenu), new FrameworkPropertyMetadata(typeof(DropDownMenu)));

        /// <summary>
        /// The default is an empty immutable array rather than default(ImmutableArray), on which
        /// most operations, enumeration included, would throw.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register(
            "MenuItems", typeof(ImmutableArray<DropDownMenuItem>), typeof(DropDownMenu), new PropertyMetadata(ImmutableArray<DropDownMenuItem>.Empty));

        public static readonly DependencyProperty DropdownHeadingProperty = DependencyProperty.Register(
            "DropdownHeading", typeof(string), typeof(DropDownMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty CanDisplaySelectedItemProperty = DependencyProperty.Register(
            "CanDisplaySelectedItem", typeof(bool), typeof(DropDownMenu), new PropertyMetadata(false));

        public string DropdownHeading
        {
            get => (string)GetValue(DropdownHeadingProperty);
            set => SetValue(DropdownHeadingProperty, value);
        }

        public ImmutableArray<DropDownMenuItem> MenuItems
        {
            get => (ImmutableArray<DropDownMenuItem>)GetValue(MenuItemsProperty);
            set => SetValue(MenuItemsProperty, value);
        }

        /// <summary>
        /// Handlers go on this control for an event that bubbles up from the items, so the
        /// handler's sender is the menu and the event args' Source is the item that was clicked.
        /// </summary>
        public event DropDownMenuItem.MenuItemClickedHandler MenuItemClicked
        {
            add => AddHandler(DropDownMenuItem.DropDownMenuItemClickedEvent, value);
            remove => RemoveHandler(DropDownMenuItem.DropDownMenuItemClickedEvent, value);
        }
    }
    
    /// <summary>
    /// Carries nothing beyond RoutedEventArgs; the clicked item is passed as its source.
    /// </summary>
    public class DropDownMenuItemClickedEventArgs : RoutedEventArgs
    {
        public DropDownMenuItemClickedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
