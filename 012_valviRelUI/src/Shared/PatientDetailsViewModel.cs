/*
 * Builds display strings for a patient once, from a PatientInfo, falling back to "Unknown" for
 * missing name, NHS number, gender and date of birth. The second constructor adds view models for
 * the unmatch and open-in-system buttons, and AreModelsSame decides whether two instances show the
 * same thing.
 */
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class PatientDetailsViewModel : ViewModelBase, IPatientDetailsViewModel
    {
        protected const string _unknown = "Unknown";
        private bool _isSelectingPatient;

        public PatientDetailsViewModel(PatientInfo patientInfo, bool showBorder = true, bool showAddress = false)
        {
            this.PatientInfo = patientInfo;
            this.ShowBorder = showBorder;
            this.Name = patientInfo.FullName ?? _unknown;
            // Only the NHS number falls back to "Unknown". The CHI display keeps whatever
            // ToDisplay returns.
            this.NhsNumberDisplay = NhsNumberHelper.ToDisplay(patientInfo.PatientIdentity?.GetNhsNumber(), " ") ?? _unknown;
            this.ChiNumberDisplay = NhsNumberHelper.ToDisplay(patientInfo.PatientIdentity?.GetChiNumber(), " ");
            this.Gender = patientInfo.Gender ?? _unknown;
            DateOfBirthData dateOfBirth = patientInfo.DateOfBirthData;
            // "Unknown" only when no date is present. A date without a full display text shows as
            // an empty string.
            this.DateOfBirth = (dateOfBirth.DateOfBirth.HasValue ? (dateOfBirth.FullDisplay ?? "") : _unknown);
            this.AgeGenderDisplay = patientInfo.GetAgeGenderDisplay();
            this.Address = PatientInfoHelpers.GetDisplayAddress(patientInfo.Address);
        }

        /// <summary>
        /// Uses the defaults of the first constructor: a border is shown.
        /// </summary>
        public PatientDetailsViewModel(
            PatientInfo patientInfo,
            ButtonSpinnerViewModel unmatchPatientViewModel,
            ButtonSpinnerViewModel openInSystemViewModel)
            : this(patientInfo)
        {
            this.UnmatchPatientButton = unmatchPatientViewModel;
            this.OpenInSystemButton = openInSystemViewModel;
        }

        /// <summary>
        /// False for any other implementation type. Otherwise it compares the border flag, the
        /// selecting state and the serialized patient info, and ignores the button view models.
        /// </summary>
        public bool AreModelsSame(IPatientDetailsViewModel other) => other is PatientDetailsViewModel other1 && this.ShowBorder == other1.ShowBorder && this.IsSelectingPatient == other1.IsSelectingPatient && this.PatientInfo.SerializeAreSame(other1.PatientInfo);

        public PatientInfo PatientInfo { get; }

        public bool ShowBorder { get; }

        public bool IsSelectingPatient
        {
            get => this._isSelectingPatient;
            set => this.SetProperty<bool>(ref this._isSelectingPatient, value, nameof(IsSelectingPatient));
        }

        public string Name { get; }

        public string NhsNumberDisplay { get; }

        public string ChiNumberDisplay { get; }

        public string DateOfBirth { get; }

        public string AgeGenderDisplay { get; }

        public string Gender { get; }

        public string Address { get; }

        /// <summary>
        /// The accent brush when a border is shown, otherwise transparent.
        /// </summary>
        public Brush BorderBrush => this.ShowBorder ? BrushesHelper.AccentColourBrush : Brushes.Transparent;

        public ButtonSpinnerViewModel UnmatchPatientButton { get; }

        public ButtonSpinnerViewModel OpenInSystemButton { get; }
    }
}
