using System.Windows.Controls;

namespace valviRel.UI.BrowserUpdateNotification
{
    public partial class BrowserUpdateNotificationView : UserControl
    {
        public BrowserUpdateNotificationView()
        {
            InitializeComponent();
        }
    }
}
