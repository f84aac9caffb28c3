using valviRel.UI.Shared.Components;
using System.Windows.Media;

namespace valviRel.UI.Shared.Components.Buttons
{
    /// <summary>
    /// Contract for a text button with an optional icon.
    /// </summary>
    public interface ILinkButtonViewModel
    {
        void OnClick();
        LinkButtonViewModel.IconType Icon { get; }
        string Text { get; }
    }

    /// <summary>
    /// Adds the resolved image and brush that the view binds to.
    /// </summary>
    public interface ILinkButtonViewModelForDesigner : ILinkButtonViewModel
    {
        ImageSource IconSource { get; }
        SolidColorBrush ForegroundColor { get; }
    }
}
