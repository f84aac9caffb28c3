/*
 * Fixed notification text, link label and two brushes. Command is never assigned, so it stays
 * null.
 */
using System.Windows.Input;
using System.Windows.Media;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientThreadNotificationMockViewModel : IPatientThreadNotificationViewModel
	{
		public string Display => "Hi Dev, you have 3 new messages and 2 new actions";
		public string LinkDisplay => "View Messages";
		public ICommand Command { get; }
		public Brush BackgroundBrush => BrushesHelper.GreyScale.Cloud;
		public Brush LinkBrush => BrushesHelper.PrimaryBlue;
	}
}
