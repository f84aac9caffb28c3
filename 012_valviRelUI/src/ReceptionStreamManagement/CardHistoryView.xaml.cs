using System.Windows.Controls;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// Interaction logic for CardHistoryView.xaml
    /// </summary>
    public partial class CardHistoryView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; any behaviour sits in the bound view model.
        /// </summary>
        public CardHistoryView()
        {
            InitializeComponent();
        }
    }
}
