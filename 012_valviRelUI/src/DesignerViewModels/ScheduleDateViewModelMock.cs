/*
 * Instantiates the real schedule-date view model with a simple dropdown menu, passing today's date
 * for both date arguments.
 */
using valviRel.UI.MessagePatient;

namespace valviRel.UI.DesignerViewModels
{
	public class ScheduleDateViewModelMock : ScheduleDateViewModel
	{
		public ScheduleDateViewModelMock() : base(new SimpleScheduleDateDropdownMenu(), System.DateTime.Today, System.DateTime.Today, true) { }
	}
}
