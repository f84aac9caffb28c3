/*
 * Describes a text box view model: text, focus, newline and bullet flags, watermark, outer and
 * border margins, and RelayCommands named Enter, Up, Down and Back.
 */
using System.Windows;
using valviRel.Desktop.Shared.ViewModels;

namespace valviRel.UI.Shared
{
    public interface ITextBoxWithCommandViewModel
    {
        FocusManager FocusManager { get; }
        string Text { get; set; }
        bool AcceptsNewline { get; }
        string Watermark { get; }
        Thickness OuterMargin { get; }
        Thickness BorderMargin { get; }
        bool BulletVisible { get; }
        RelayCommand EnterCommand { get; }
        RelayCommand UpCommand { get; }
        RelayCommand DownCommand { get; }
        RelayCommand BackCommand { get; }
    }
}
