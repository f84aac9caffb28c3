/*
 * A menu entry or separator for the toolbar, built only through CreateItem or CreateSeparator and
 * immutable apart from the spinner flag. CreateItem makes a normal entry. CreateSeparator makes a
 * one-unit silver line with a no-op command. Blank text fields are stored as null. Visibility is
 * derived from the title unless the entry is a separator.
 */
using System;
using System.Diagnostics;
using valviRel.UI;
using valviRel.UI.Shared;
using Valvirel.Shared.ViewModels;
using Valvirel.Library.Extensions;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.Toolbar
{
    [DebuggerDisplay("{" + nameof(Title) + "}")]
    public class MenuItemViewModel : ViewModelBase, IToolbarItemViewModel
    {
        /// <summary>
        /// isSeperator is always false here, and a missing badge brush becomes Transparent rather
        /// than null.
        /// </summary>
        public static MenuItemViewModel CreateItem(string title, string helperText, string toolTip, Action onSelect, bool hasBottomBorder, Brush titleBrush, string linkText, bool isEnabled, string labelText, ImageSource icon, bool isRedesignedToolbar, string badgeDisplay = null, Brush badgeDisplayBrush = null) =>
            new MenuItemViewModel(title, helperText, toolTip, onSelect, hasBottomBorder, titleBrush, linkText, isEnabled, false, badgeDisplay, badgeDisplayBrush ?? Brushes.Transparent, labelText, icon, isRedesignedToolbar);

        /// <summary>
        /// The title is empty, so this entry stays visible only because isSeperator is true.
        /// </summary>
        public static MenuItemViewModel CreateSeparator() =>
            new MenuItemViewModel("", "", "", Actions.Empty, false, null, "", true, true, null, Brushes.Transparent, null, null, false);
        
        /// <summary>
        /// This is the only mutable state, and it raises change notification through SetProperty.
        /// </summary>
        private bool _isSpinnerActive;

        private MenuItemViewModel(string title, string helperText, string toolTip, Action onSelect, bool
            hasBottomBorder, Brush titleBrush, string linkText, bool isEnabled, bool isSeperator, string badgeDisplay, Brush badgeDisplayBrush, string labelText, ImageSource icon, bool isRedesignedToolbar)
        {
            Title = title;
            // Whitespace-only tooltip, link and helper text become null, while Title, LabelText
            // and BadgeDisplay are kept exactly as passed.
            ToolTip = toolTip.IsNullEmptyOrWhiteSpace() ? null : toolTip;
            TitleBrush = titleBrush;
            LinkText = linkText.IsNullEmptyOrWhiteSpace() ? null : linkText;
            IsEnabled = isEnabled;
            HelperText = helperText.IsNullEmptyOrWhiteSpace() ? null : helperText;
            // A null onSelect yields a command that does nothing when run.
            Command = new RelayCommand(() => onSelect?.Invoke());
            // Both operands are bools, so the non-short-circuit | gives the same result as ||. A
            // separator always gets the silver border.
            BorderBrush = hasBottomBorder | isSeperator ? BrushesHelper.GreyScale.Silver : Brushes.Transparent;
            // NaN means WPF auto-sizes the height, while a separator is a fixed 1-unit line.
            Height = isSeperator ? 1 : double.NaN;
            IsSeparator = isSeperator;
            // For example, a non-separator titled "  " is hidden, and a separator with an empty
            // title is shown.
            IsVisible = !title.IsNullEmptyOrWhiteSpace() | isSeperator;
            BadgeDisplay = badgeDisplay;
            BadgeDisplayBrush = badgeDisplayBrush;
            LabelText = labelText;
            // When no icon is given, a stone-grey "Line.Search" SVG icon is used.
            Icon = icon ?? SvgIconsHelper.GetIcon("Line.Search", BrushesHelper.GreyScale.Stone);
        }

        public string Title { get; }

        public string ToolTip { get; }

        public string HelperText { get; }

        public Brush TitleBrush { get; }

        public ICommand Command { get; }

        public Brush BorderBrush { get; }

        public string LinkText { get; }

        public bool IsEnabled { get; }

        public double Height { get; }

        public bool IsVisible { get; }

        public string BadgeDisplay { get; }

        public Brush BadgeDisplayBrush { get; }

        public string LabelText { get; }

        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => SetProperty(ref _isSpinnerActive, value);
        }

        public ImageSource Icon { get; }
        public bool IsSeparator { get; }

        public override string ToString() => Title;
    }
}
