using System.Windows.Controls;

namespace valviRel.UI.ReceptionStream
{
    public partial class ReceptionStreamUploadContentView : UserControl
    {
        public ReceptionStreamUploadContentView()
        {
            InitializeComponent();
        }
    }
}
