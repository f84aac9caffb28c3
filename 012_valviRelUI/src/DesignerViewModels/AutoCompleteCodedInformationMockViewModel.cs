/*
 * Hands the generic autocomplete mock a single coded-information item, so the base constructor
 * selects that item as the current selection.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;

namespace valviRel.UI.DesignerViewModels
{
	public class AutoCompleteCodedInformationMockViewModel : AutoCompleteTextBoxMockViewModel<CodedInformationViewModel>
	{
		public AutoCompleteCodedInformationMockViewModel() : base(ImmutableArray.Create(_CreateCodedInfo()))
		{
		}

		/// <summary>
		/// Builds one entry whose code is also its only listed code, passed through the factory
		/// that returns null only for null input.
		/// </summary>
		private static CodedInformationViewModel _CreateCodedInfo()
		{
			var medicalCode = new MedicalCode("Code", CodeScheme.Read);

			return CodedInformationViewModel.FromCodedInformation(
				new CodedInformation("Coded Info", medicalCode, ImmutableArray.ToImmutableArray(new[] { medicalCode })));
		}
	}
}
