/*
 * Code-behind for a user control that builds its XAML content, then registers itself with a shared
 * helper keyed by the host view model type.
 */
using System.Windows.Controls;
using valviRel.UI.Shared;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// Interaction logic for PatientThreadMessagePatientHostView.xaml
    /// </summary>
    public partial class PatientThreadMessagePatientHostView : UserControl
    {
        public PatientThreadMessagePatientHostView()
        {
            InitializeComponent();
            PatientInteractionViewHelpers.RegisterOnLoadedAnyOtherWindowFullyCoversThis<PatientThreadMessagePatientHostViewModel>(this);
        }
    }
}
