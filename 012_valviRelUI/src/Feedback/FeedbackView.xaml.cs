using System.Windows.Controls;

namespace valviRel.UI.Feedback
{
    public partial class FeedbackView : UserControl
    {
        public FeedbackView()
        {
            InitializeComponent();
        }
    }
}
