using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    public partial class ExternalEmailHostView : UserControl
    {
        public ExternalEmailHostView()
        {
            InitializeComponent();
        }
    }
}
