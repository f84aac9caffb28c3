/*
 * Code-behind for a notification view. When its grid receives a mouse press, it runs the Command
 * of its PatientThreadNotificationViewModel data context with a null parameter.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadNotificationView : UserControl
    {
        public PatientThreadNotificationView()
        {
            InitializeComponent();
        }

        private void Grid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            UIHelpers.WithDataContextOf<PatientThreadNotificationViewModel>(this, m =>
            {
                m.Command.Execute(null);
            });
        }
    }
}
