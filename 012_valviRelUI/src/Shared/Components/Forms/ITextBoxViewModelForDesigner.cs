/*
 * Designer-time text box contract that adds the border brush, thickness, padding and icon the view
 * binds to.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared.Components.Forms
{
    public interface ITextBoxViewModelForDesigner : ITextBoxViewModel
    {
        SolidColorBrush BorderBrush { get; }
        int BorderThickness { get; }
        int BorderPadding { get; }
        ImageSource Icon { get; }
    }
}
