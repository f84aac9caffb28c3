/*
 * Declares a patient's display fields beside its PatientInfo, a settable selecting flag, a border
 * brush, spinner buttons for unmatching and opening in a system, and a comparison with another
 * instance.
 */
using PropertyChanged;
using valviRel.Shared.Patient;
using valviRel.UI.PatientThread;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public interface IPatientDetailsViewModel
    {
        PatientInfo PatientInfo { get; }

        string Name { get; }
        string NhsNumberDisplay { get; }
        string DateOfBirth { get; }
        string Gender { get; }
        string AgeGenderDisplay { get; }
        string Address { get; }
        bool IsSelectingPatient { get; set; }
        Brush BorderBrush { get; }
        ButtonSpinnerViewModel UnmatchPatientButton { get; }
        ButtonSpinnerViewModel OpenInSystemButton { get; }

        bool AreModelsSame(IPatientDetailsViewModel other);
    }
}
