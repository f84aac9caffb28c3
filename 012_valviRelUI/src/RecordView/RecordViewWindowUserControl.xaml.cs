using System.Windows.Controls;

namespace valviRel.UI.RecordView
{
    public partial class RecordViewWindowUserControl : UserControl
    {
        public RecordViewWindowUserControl()
        {
            InitializeComponent();
        }
    }
}
