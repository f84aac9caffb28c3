/*
 * Describes design-time window chrome with fixed settings: a 40-unit title bar drawn with a
 * transparent brush, content rendered inside the title bar, and the Night grey used for the title
 * text, icons, background and border shadow. Title is set once in the constructor. The pin and
 * close-button flags keep their default false, and the pin tool tip starts as null.
 */
using System.Windows;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class PopoutWindowMockViewModel : IWindowViewModel
    {
        public string Title { get;  }
        public ViewModelBase CurrentViewModel { get; set; }
        public ViewModelBase TitleBarContentViewModel { get; set; }
        public bool TopMost { get; set; }
        public bool ShowPin { get; }
        public bool ShowCloseButton { get;  }
        public bool ShowTitleBar { get; } = true;
        public Brush WindowTitleBrush { get; } = Brushes.Transparent;
        public Brush TitleForegroundBrush { get; } = BrushesHelper.GreyScale.Night;
        public Brush IconsBrush { get; } = BrushesHelper.GreyScale.Night;
        public Brush WindowBackgroundBrush { get; } = BrushesHelper.GreyScale.Night;
        public Brush BorderShadowBrush { get; } = BrushesHelper.GreyScale.Night;
        /// <summary>
        /// Only the top edge gets a one-unit shadow.
        /// </summary>
        public Thickness TitleShadowThickness { get; } = new Thickness(0, 1, 0, 0);
        public int TitleBarHeight { get; } = 40;
        public bool RenderContentInTitleBar { get; } = true;
        public string PinToolTip { get; set; }

        public PopoutWindowMockViewModel()
        {
            Title = "Mock Window";
            CurrentViewModel = null;
        }
    }
}
