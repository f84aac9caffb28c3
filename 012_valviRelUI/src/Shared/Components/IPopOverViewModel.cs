/*
 * Contract for a pop-over that hosts a settable content view model. Open animates unless false is
 * passed.
 */
using System.Windows.Controls.Primitives;

namespace valviRel.UI.Shared.Components
{
    public interface IPopOverViewModel
    {
        ViewModelBase ContentViewModel { get; set; }
        bool IsOpen { get; }
        void Close();
        void Open(bool animate = true);
        PopupAnimation Animation { get; set; }
    }
}
