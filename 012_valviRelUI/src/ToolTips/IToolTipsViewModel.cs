/*
 * Contract for a tooltip view model: title, content, an image string, a link button and a close
 * command.
 */
using System.Windows.Input;

namespace valviRel.UI.ToolTips
{
    public interface IToolTipsViewModel
    {
        string Title { get; }
        string Content { get; }
        Shared.ButtonViewModel Link { get; }
        string Image { get; }
        ICommand CloseAction { get; }
    }
}
