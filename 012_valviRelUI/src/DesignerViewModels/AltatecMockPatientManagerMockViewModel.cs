/*
 * Provides a patient list of four fixed rows and an IsLoading flag that is always true. The
 * constructor builds each row through _Create, which wraps the text fields, the current flag and a
 * Select button made by _CreateButton.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.AltatecMockPatientManager;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class AltatecMockPatientManagerMockViewModel : IAltatecMockPatientManagerViewModel
	{
		public ImmutableArray<MockPatientViewModel> Patients { get; }
		/// <summary>
		/// This is get-only and initialised to true, so it can never change.
		/// </summary>
		public bool IsLoading { get; } = true;

		public AltatecMockPatientManagerMockViewModel()
		{
			// The first row has a display name only. Its age and gender stay empty strings, and it
			// is the only row whose button takes the default spinner state.
			Patients = ImmutableArray.ToImmutableArray(new[]
			{
				_Create("Clear Current", isCurrent: false, select: _CreateButton(true)),
				_Create("Patient 1", "10y", "Male", false, _CreateButton(true, true)),
				_Create("Patient 2", "56y", "Female", true, _CreateButton(false, false)),
				_Create("Patient 3", "7d", "Unknown", false, _CreateButton())
			}
				);
		}

		/// <summary>
		/// The button is given a null command. isSpinnerActive defaults to false, so the bare call
		/// on the last row gives a visible button with no spinner.
		/// </summary>
		private static ButtonSpinnerViewModel _CreateButton(bool isVisislbe = true, bool isSpinnerActive = default) =>
			new ButtonSpinnerViewModel(default(ICommand), isVisislbe, "Select")
				{ IsSpinnerActive = isSpinnerActive };

		/// <summary>
		/// select defaults to null. Every row above passes a button explicitly.
		/// </summary>
		private static MockPatientViewModel _Create(string displayName, string age = "", string gender = "",
			bool isCurrent = false, ButtonSpinnerViewModel select = null)
		{
			return new MockPatientViewModel(displayName, age, gender, isCurrent, select);
		}
	}
}
