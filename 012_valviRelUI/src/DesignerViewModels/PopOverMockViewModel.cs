/*
 * Implements the pop-over interface with an open, slide-animated pop-over and no content; Open and
 * Close do nothing, so IsOpen changes only through its setter.
 */
using System.Windows.Controls.Primitives;
using valviRel.UI.Shared.Components;
using valviRel.Desktop.Shared.Extensions;


namespace valviRel.UI.DesignerViewModels
{
    public class PopOverMockViewModel : IPopOverViewModel
    {
        public bool IsOpen { get; set; } = true;
        public PopupAnimation Animation { get; set; } = PopupAnimation.Slide;
        public ViewModelBase? ContentViewModel { get; set; }

        public void Close() { }

        public void Open(bool animate = true) { }
    }
}
