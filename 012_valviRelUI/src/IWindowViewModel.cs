/*
 * Shell-window contract: title and title-bar layout, theme brushes, a topmost flag and
 * close-button flag, and the view models shown as main content and title-bar content. TopMost and
 * both content view models are settable, so a window can change after it is created.
 */
using System.Windows.Media;

namespace valviRel.UI
{
    public interface IWindowViewModel
    {
        string Title { get; }
        bool ShowTitleBar { get; }
        bool RenderContentInTitleBar { get; }
        Brush WindowTitleBrush { get; }
        Brush TitleForegroundBrush { get; }
        Brush WindowBackgroundBrush { get; }
        Brush BorderShadowBrush { get; }
        System.Windows.Thickness TitleShadowThickness { get; }
        Brush IconsBrush { get; }
        bool TopMost { get; set; }
        bool ShowCloseButton { get; }

        ViewModelBase CurrentViewModel { get; set; }
        ViewModelBase TitleBarContentViewModel { get; set; }
        int TitleBarHeight { get; }
    }
}
