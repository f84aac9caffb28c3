/*
 * Code-behind for the assignment confirmation control; its constructor only loads the control's
 * XAML-defined content.
 */
using System.Windows.Controls;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// Interaction logic for AssignmentConfirmationView.xaml
    /// </summary>
    public partial class AssignmentConfirmationView : UserControl
    {
        public AssignmentConfirmationView()
        {
            InitializeComponent();
        }
    }
}
