/*
 * Supplies fixed patient details for the call view. Only the mobile button is given a number; the
 * home and other buttons are created with a null number.
 */
using valviRel.UI.Shared;
using valviRel.UI.Voip;

namespace valviRel.UI.DesignerViewModels
{
	public class VoipMockViewModel : IVoipViewModel
	{
		public bool HasPatientDetails => true;

		public string PatientName => "CARTER, Jimmy (Mr)";

		public ButtonViewModel Mobile { get; } = _Create("07700900123");
		public ButtonViewModel Home { get; } = _Create(null);
		public ButtonViewModel Other { get; } = _Create(null);

		public string OtherText { get; set; }

		/// <summary>
		/// All three buttons share the same null first argument and true second argument, and
		/// differ only in the number passed last.
		/// </summary>
		private static ButtonViewModel _Create(string number) => new ButtonViewModel(null, true, number);
	}
}
