/*
 * Code-behind for the patient list view: a mouse press on a Border runs the Select command of its
 * MockPatientViewModel data context, but only when that command is enabled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.AltatecMockPatientManager
{
    [ExcludeFromCodeCoverage]
    public partial class AltatecMockPatientManagerView : UserControl
    {
        public AltatecMockPatientManagerView()
        {
            InitializeComponent();
        }

        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses from any sender other than a Border are ignored.
            if (!(sender is Border border))
            {
                return;
            }

            border.WithDataContextOf<MockPatientViewModel>(vm =>
            {
                if (vm.Select.Enabled)
                {
                    vm.Select.Command.Execute(null);
                }
            });
        }
    }
}
