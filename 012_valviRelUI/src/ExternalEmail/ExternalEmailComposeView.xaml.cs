/*
 * Forwards the body text box's mouse-down button and key-down key, plus the current modifiers, to
 * the ExternalEmailComposeViewModel through UIHelpers.WithDataContextOf.
 */
using System.Windows.Input;
using valviRel.UI.Shared.Components.Forms;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// Interaction logic for ExternalEmailComposeView.xaml
    /// </summary>
    public partial class ExternalEmailComposeView
    {
        public ExternalEmailComposeView()
        {
            InitializeComponent();
        }

        private void BodyTextBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIHelpers.WithDataContextOf<ExternalEmailComposeViewModel>(this, vm => vm.OnBodyTextBoxMouseDown(e.ChangedButton));
        }

        private void BodyTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.Modifiers is read as the event is handled, so it reflects the modifiers
            // held with this key.
            UIHelpers.WithDataContextOf<ExternalEmailComposeViewModel>(this, vm => vm.OnBodyTextBoxKeyDown(e.Key, Keyboard.Modifiers));
        }
    }
}
