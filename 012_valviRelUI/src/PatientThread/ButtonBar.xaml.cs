/*
 * Code-behind for the button bar; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.PatientThread
{
    public partial class ButtonBar
    {
        public ButtonBar()
        {
            InitializeComponent();
        }
    }
}
