using System.Windows.Controls;

namespace valviRel.UI.PopoutWindow
{
    public partial class LoginConfirmationView : UserControl
    {
        public LoginConfirmationView()
        {
            InitializeComponent();
        }
    }
}
