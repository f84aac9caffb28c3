using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Shared.Attachments
{
    public partial class AttachFileControlButtonsView : UserControl
    {
        public AttachFileControlButtonsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model's click is a method, not a command.
        /// </summary>
        private void AttachButton_Click(object sender, RoutedEventArgs e) =>
            (DataContext as IAttachFileControlButtonsViewModel)?.OnAttachButtonClick();
    }
}
