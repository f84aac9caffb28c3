using System.Windows.Controls;

namespace valviRel.UI.ChainWarnings
{
    public partial class PromptUserToJoinWorkspaceView : UserControl
    {
        public PromptUserToJoinWorkspaceView()
        {
            InitializeComponent();
        }
    }
}
