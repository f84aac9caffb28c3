using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Guide
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            // Builds the child controls defined in WelcomeView.xaml.
            InitializeComponent();
        }
    }
}
