/*
 * Immutable row model for one entry in the mock patient list, holding its labels, whether it is
 * the current patient, and its Select button. Age and gender are null for the Clear row.
 * BorderBrush is red for the selected row and the accent colour otherwise.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using valviRel.UI.Shared;

namespace valviRel.UI.AltatecMockPatientManager
{
    [ExcludeFromCodeCoverage]
    public class MockPatientViewModel
    {
        public MockPatientViewModel(string displayName, string age, string gender, bool isSelected, ButtonSpinnerViewModel select)
        {
            DisplayName = displayName;
            Age = age;
            Gender = gender;
            IsSelected = isSelected;
            Select = select;
        }
        
        public string DisplayName { get; }
        public string Age { get; }
        public string Gender { get; }
        public bool IsSelected { get; }
        public ButtonSpinnerViewModel Select { get; }

        public Brush BorderBrush => IsSelected
            ? BrushesHelper.Red.Intensity100
            : BrushesHelper.AccentColourBrush;
    }
}
