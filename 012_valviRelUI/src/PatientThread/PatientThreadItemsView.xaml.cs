/*
 * Code-behind for the patient thread items control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadItemsView : UserControl
    {
        public PatientThreadItemsView()
        {
            InitializeComponent();
        }
    }
}
