using System.Windows.Controls;

namespace valviRel.UI.ReceptionStream
{
    public partial class ReceptionStreamUploadTemplateView : UserControl
    {
        public ReceptionStreamUploadTemplateView()
        {
            InitializeComponent();
        }
    }
}
