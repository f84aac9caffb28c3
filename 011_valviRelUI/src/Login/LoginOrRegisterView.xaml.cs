using System.Windows.Controls;

namespace valviRel.UI.Login
{
    public partial class LoginOrRegisterView : UserControl
    {
        public LoginOrRegisterView()
        {
            InitializeComponent();
        }
    }
}
