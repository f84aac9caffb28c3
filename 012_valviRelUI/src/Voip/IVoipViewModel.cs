/*
 * Contract for a call view model: a patient-details flag and name, Mobile, Home and Other buttons,
 * and editable other text.
 */
namespace valviRel.UI.Voip
{
    public interface IVoipViewModel
    {
        bool HasPatientDetails { get; }
        string PatientName { get; }
        Shared.ButtonViewModel Mobile { get; }
        Shared.ButtonViewModel Home { get; }
        string OtherText { get; set; }
        Shared.ButtonViewModel Other { get; }
    }
}
