/*
 * Extends the image button view model with an enable flag that starts true. Setting the flag also
 * raises a change notification for Opacity, which is 1 when enabled and 0.5 otherwise, so the
 * button's displayed opacity follows the flag.
 */
using valviRel.UI.Shared;
using System.Windows.Input;

namespace valviRel.UI
{
    public class UndoRedoButtonViewModel : ButtonImageViewModel
    {
        private bool _isEnabled = true;

        public UndoRedoButtonViewModel(ICommand command, bool visible, string text, string imageSource) : base(
            command, visible, text, imageSource)
        {
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetPropertyWithAction(ref _isEnabled, value, _ => OnPropertyChanged(nameof(Opacity)));
        }

        public double Opacity => IsEnabled ? 1 : 0.5;
    }
}
