/*
 * Code-behind that switches a read-receipt view between summary and details. Hovering shows the
 * details, leaving hides them, and a click flips the current mode.
 */
using System.Windows.Controls;

namespace valviRel.UI.PatientThread
{

    public partial class ReadReceiptsView : UserControl
    {
        public ReadReceiptsView()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _WithDataContext(m =>
            {
                m.FlipView();
            });
        }

        private void UIElement_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _WithDataContext(m =>
            {
                // Flipping only when details are hidden stops a hover from flipping a view that
                // already shows them.
                if (!m.ShowReadReceiptDetails)
                {
                    m.FlipView();
                }
            });
        }

        private void UIElement_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _WithDataContext(m =>
            {
                // Leaving flips only when details are showing. After enter shows them and a click
                // hides them, leave therefore does nothing.
                if (m.ShowReadReceiptDetails)
                {
                    m.FlipView();
                }
            });
        }

        private void _WithDataContext(System.Action<ReadReceiptsViewModel> action)
        {
            this.WithDataContextOf(action);
        }
    }
}
