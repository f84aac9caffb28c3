/*
 * Supplies one tool tip's title, content, image path and link for design-time display. The link
 * button wraps a RelayCommand over an empty action, so clicking it runs nothing.
 */
using System.Windows.Input;
using valviRel.UI.Shared;
using valviRel.UI.ToolTips;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ToolTipsMockViewModel : IToolTipsViewModel
    {
        public ICommand CloseAction { get; }
        public string Title { get; } = "While ALTATEC is opening, did you know?";
        public string Content { get; } = "NICE now recommend co-amoxiclav is used for IE COPD";
        public ButtonViewModel Link { get; } = new ButtonViewModel(new RelayCommand(Actions.Empty), true, "Link here");
        public string Image { get; } = "../Resources/ToolTips/icons8-Lungs-50 .png";
    }
}
