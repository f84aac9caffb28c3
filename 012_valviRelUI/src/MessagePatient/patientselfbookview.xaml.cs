/*
 * Code-behind for the patient self-book view; it only loads its markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient
{
    public partial class PatientSelfBookView : UserControl
    {
        public PatientSelfBookView()
        {
            InitializeComponent();
        }
    }
}
