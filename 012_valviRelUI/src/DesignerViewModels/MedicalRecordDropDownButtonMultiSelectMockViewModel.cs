/*
 * Supplies a fixed multi-select drop-down: six checkbox entries, followed by a final submit button
 * whose action completes at once. Both lists are expression-bodied, so each read calls the
 * factories again and builds a new array. Checkbox state changed through one read is therefore not
 * carried into the next read.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class MedicalRecordDropDownButtonMultiSelectMockViewModel : IDropDownButtonMultiSelectViewModel
	{
		public bool IsEnabled => true;
		public string Title => "Create patient record summary";

		public ImmutableArray<CheckboxDropDownMultiSelectMenuItem> MenuItems => ImmutableArray.ToImmutableArray(new[] {
			CheckboxDropDownMultiSelectMenuItem.Create(text: "Allergies", isChecked: true),
			CheckboxDropDownMultiSelectMenuItem.Create("Immunisations", isChecked: true),
			CheckboxDropDownMultiSelectMenuItem.Create(text: "Investigations", isChecked: true),
			CheckboxDropDownMultiSelectMenuItem.Create(text: "Latest 3 consultations", isChecked: false),
			CheckboxDropDownMultiSelectMenuItem.Create(text: "Medications", isChecked: true),
			CheckboxDropDownMultiSelectMenuItem.Create(text: "Problems", isChecked: true) });

		/// <summary>
		/// Appends the Create button after the checkbox entries, typed as the shared menu-item
		/// interface so both kinds fit in one array.
		/// </summary>
		public ImmutableArray<IDropDownMultiSelectMenuItem> AllMenuItems => ImmutableArray.ToImmutableArray(Enumerable.Concat<IDropDownMultiSelectMenuItem>(MenuItems, new[] { ButtonDropDownMultiSelectMenuItem.Create(text: "Create", onSubmitAction: () => Task.CompletedTask) }));

		public string ButtonImageUrl => "../Resources/icons8-Clipboard Filled-50.png";
		public bool IsButtonImageVisible => true;

		/// <summary>
		/// Ignores the argument, so IsEnabled stays true.
		/// </summary>
		public void SetIsEnabled(bool isEnabled)
		{
		}

		/// <summary>
		/// Returns true for any text, including the entry that is shown unchecked.
		/// </summary>
		public bool? GetMenuItemCheckedByText(string text) => true;
	}
}
