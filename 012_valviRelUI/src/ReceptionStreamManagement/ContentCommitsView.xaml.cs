using System.Windows.Controls;

namespace valviRel.UI.ReceptionStreamManagement
{
    public partial class ContentCommitsView : UserControl
    {
        public ContentCommitsView()
        {
            InitializeComponent();
        }
    }
}
