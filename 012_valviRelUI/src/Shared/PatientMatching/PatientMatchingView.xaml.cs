/*
 * Code-behind for the patient matching view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared.PatientMatching
{
    public partial class PatientMatchingView : UserControl
    {
        public PatientMatchingView()
        {
            InitializeComponent();
        }
    }
}
