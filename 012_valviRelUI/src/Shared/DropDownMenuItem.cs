/*
 * A templated content control for one drop-down menu entry, carrying an Id, description, tooltip
 * text, optional icon, a selection flag and two bindable commands. When its template is applied it
 * looks for the Border named PART_dropDownMenuItem and turns a mouse-up on it into the bubbling
 * MenuItemClicked routed event, raised with this item as the source, which DropDownMenu passes on
 * to its subscribers. Text is bold by default through overridden font-weight metadata.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    [TemplatePart(Name = "PART_dropDownMenuItem", Type = typeof(Border))]
    public class DropDownMenuItem : ContentControl
    {
        /// <summary>
        /// A plain CLR property rather than a dependency property, so it cannot be a binding target
        /// and raises no change notification.
        /// </summary>
        public Guid Id { get; set; }
        public static readonly DependencyProperty TooltipContentProperty = DependencyProperty.Register(
            "TooltipContent", typeof(string), typeof(DropDownMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(DropDownMenuItem), new PropertyMetadata(""));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(IconKind?), typeof(DropDownMenuItem), new PropertyMetadata(null));
        
        public string TooltipContent
        {
            get => (string)GetValue(TooltipContentProperty);
            set => SetValue(TooltipContentProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public static readonly DependencyProperty OnSelectActionProperty = DependencyProperty.Register(
            "OnSelectAction", typeof(ICommand), typeof(DropDownMenuItem), new PropertyMetadata(null));

        public ICommand OnSelectAction
        {
            get => (ICommand)GetValue(OnSelectActionProperty);
            set => SetValue(OnSelectActionProperty, value);
        }

        public static readonly DependencyProperty OnExecuteActionProperty = DependencyProperty.Register(
            "OnExecuteAction", typeof(ICommand), typeof(DropDownMenuItem), new PropertyMetadata(null));

        public ICommand OnExecuteAction
        {
            get => (ICommand)GetValue(OnExecuteActionProperty);
            set => SetValue(OnExecuteActionProperty, value);
        }

        public IconKind? Icon
        {
            get => (IconKind?)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(DropDownMenuItem), new PropertyMetadata(false));

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
        
        static DropDownMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownMenuItem), new FrameworkPropertyMetadata(typeof(DropDownMenuItem)));
            // Overriding the inherited FontWeight metadata makes bold the default for every item
            // unless a style or a local value sets another weight.
            FontWeightProperty.OverrideMetadata(typeof(DropDownMenuItem), new FrameworkPropertyMetadata(FontWeights.Bold));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template has no Border with this name, the item still renders but never
            // raises the click event.
            if (Template.FindName("PART_dropDownMenuItem", this) is Border border)
            {
                border.MouseUp += MenuItem_Clicked;
            }
        }

        private void MenuItem_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Marking the mouse-up as handled stops it bubbling further as a mouse event; the
            // click then travels only as the routed event raised next.
            e.Handled = true;
            RaiseEvent(new DropDownMenuItemClickedEventArgs(DropDownMenuItemClickedEvent, this));
        }

        /// <summary>
        /// Bubble routing lets an ancestor such as DropDownMenu handle clicks coming from any item
        /// in its subtree.
        /// </summary>
        public static readonly RoutedEvent DropDownMenuItemClickedEvent =
            EventManager.RegisterRoutedEvent("MenuItemClicked", RoutingStrategy.Bubble, typeof(MenuItemClickedHandler),
                typeof(DropDownMenuItem));

        public delegate void MenuItemClickedHandler(object sender, DropDownMenuItemClickedEventArgs e);
    }
}
