/*
 * Immutable display model for one row in a searchable menu, built only through the static
 * factories. Each factory fixes a style: a bordered header, a sub-header, a selectable template, a
 * "no template" entry, or a footer with an asynchronous action. The private constructor fills in
 * shared defaults, so rows differ only in the values each factory passes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public class SearchableMenuItemViewModel : DescribedItem
    {
        public override Brush TitleBrush { get; }
        public Brush DisableForeground { get; }

        public FontWeight FontWeight { get; }
        public int FontSize { get; }
        public ICommand Command { get; }
        public Brush BorderBrush { get; }
        public Brush BackgroundBrush { get; }
        public Brush HighlightBrush { get; }
        public bool DisplayAsNew { get; }

        public Thickness BorderThickness { get; }
        public override bool IsEnabled { get; }
        public override string Description { get; }

        public static SearchableMenuItemViewModel CreateHeader(string text, bool displayAsNew)
        {
            // Headers and sub-headers are disabled and have no command, so they serve as group
            // labels that cannot be clicked. Only headers draw a one-unit top border and can carry
            // the new marker.
            return new SearchableMenuItemViewModel(text, new Thickness(0, 1, 0, 0), FontWeights.DemiBold, null, 
                false, BrushesHelper.GreyScale.Metal, null, null, 14, displayAsNew);
        }

        public static SearchableMenuItemViewModel CreateSubHeader(string text)
        {
            return new SearchableMenuItemViewModel(text, new Thickness(0, 0, 0, 0), FontWeights.DemiBold, null, 
                false, BrushesHelper.GreyScale.Metal, null, null, 13);
        }

        public static SearchableMenuItemViewModel CreateMessageTemplate(string text, Action fnSelect, bool enabled = true,
            Brush titleBrush = null, Brush highlightBrush = null)
        {
            // Template rows use the accent colour for both the title and the highlight when
            // callers pass no brushes. Passing enabled as false still attaches the command but
            // marks the row as not enabled.
            return new SearchableMenuItemViewModel(text, new Thickness(0, 0, 0, 0), FontWeights.Normal,
                new RelayCommand(fnSelect), enabled, titleBrush ?? BrushesHelper.AccentColourBrush, null, highlightBrush);
        }

        public static SearchableMenuItemViewModel CreateNoMessageTemplate(string text, Action fnSelect)
        {
            return new SearchableMenuItemViewModel(text, new Thickness(0, 0, 0, 0), FontWeights.Normal,
                new RelayCommand(fnSelect), true, BrushesHelper.AccentColourBrush);
        }

        public static SearchableMenuItemViewModel CreateFooter(string text, Func<Task> perform)
        {
            // The footer reverses the usual colours, with white text on an accent background, and
            // runs its Func through an AsyncRelayCommand.
            return new SearchableMenuItemViewModel(text, new Thickness(0, 0, 0, 0), FontWeights.DemiBold,
                new AsyncRelayCommand(perform), true, BrushesHelper.GreyScale.White, BrushesHelper.AccentColourBrush);
        }

        private SearchableMenuItemViewModel(string text, Thickness borderThickness,
            FontWeight fontWeight, ICommand command, bool enabled, Brush titleBrush,
            Brush backgroundBrush = null, Brush highlightBrush = null, int fontSize = 12, bool displayAsNew = false)
        {
            Description = text;
            IsEnabled = enabled;
            TitleBrush = titleBrush;
            // A null background becomes transparent and a null highlight becomes the accent
            // colour. The border brush and the disabled text colour are the same for every row,
            // and the font size is 12 unless a factory passes 13 or 14.
            BackgroundBrush = backgroundBrush ?? Brushes.Transparent;
            Command = command;
            BorderBrush = BrushesHelper.GreyScale.Silver;
            BorderThickness = borderThickness;
            FontWeight = fontWeight;
            FontSize = fontSize;
            DisableForeground = BrushesHelper.GreyScale.Metal;
            HighlightBrush = highlightBrush ?? BrushesHelper.AccentColourBrush;
            DisplayAsNew = displayAsNew;
        }
    }
}
