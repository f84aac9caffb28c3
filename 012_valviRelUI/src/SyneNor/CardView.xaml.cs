using System.Windows.Controls;

namespace valviRel.UI.SyneNor
{
    /// <summary>
    /// Interaction logic for CardView.xaml
    /// </summary>
    public partial class CardView : UserControl
    {
        /// <summary>
        /// Shows the card's Reason title and its SuggestEditButton.
        /// </summary>
        public CardView()
        {
            InitializeComponent();
        }
    }
}
