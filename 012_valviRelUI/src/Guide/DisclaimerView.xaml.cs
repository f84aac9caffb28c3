using System.Windows.Controls;

namespace valviRel.UI.Guide
{
    public partial class DisclaimerView : UserControl
    {
        public DisclaimerView()
        {
            InitializeComponent();
        }
    }
}
