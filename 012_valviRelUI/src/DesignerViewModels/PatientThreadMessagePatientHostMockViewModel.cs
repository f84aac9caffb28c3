/*
 * Hosts a mock patient thread and a mock footer, both created once in the constructor. The host is
 * always enabled and its patient-change spinner is always shown.
 */
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientThreadMessagePatientHostMockViewModel : IPatientThreadMessagePatientHostViewModel
	{
		public PatientThreadMessagePatientHostMockViewModel()
		{
			SelectedThread = new PatientThreadMockViewModel();
			Footer = new PatientThreadHostFooterMockViewModel();
		}

		public bool IsEnabled => true;

		public bool ShowPatientChangeSpinner => true;

		public IPatientThreadViewModel SelectedThread { get; }

		public IPatientThreadHostFooterViewModel Footer { get; }
	}
}
