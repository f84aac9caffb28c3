using System.Windows.Controls;

namespace valviRel.UI.Voip
{
    public partial class VoipView : UserControl
    {
        public VoipView()
        {
            InitializeComponent();
        }
    }
}
