/*
 * Builds a patient-details view model from fixed sample text, either through the parameterless
 * constructor or by overriding any field through the optional-argument one. Every query is
 * answered with a constant value.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientDetailsMockViewModel : IPatientDetailsViewModel
    {
        /// <summary>
        /// Passes null for the identifier, so SystemIdentifier ends up 0. Calling the other
        /// constructor with only a name instead keeps its default of 30.
        /// </summary>
        public PatientDetailsMockViewModel() : this("DOE, Jane", "18-Aug-2019", "(32y, F)", "1 Example Road, AB1 2CD", null)
        { }

        public ButtonSpinnerViewModel UnmatchPatientButton { get; } = new ButtonSpinnerViewModel(null, 
            true, "Unmatch", "", true);

        public PatientDetailsMockViewModel(string name = "DOE, Jane", 
            string dateOfBirth = "18-Aug-2019", 
            string ageGenderDisplay = "(32y, F)", 
            string address = "1 Example Road, AB1 2CD",
            int? systemIdentifier = 30)
        {
            Name = name;
            NhsNumberDisplay = NhsNumberHelper.ToDisplay("987 654 3210");
            ChiNumberDisplay = NhsNumberHelper.ToDisplay("123 456 7890");
            DateOfBirth = dateOfBirth;
            AgeGenderDisplay = ageGenderDisplay;
            Address = address;
            // The whole address is reused as its last line.
            LastLineOfAddress = address;
            SystemIdentifier = systemIdentifier.GetValueOrDefault();
        }

        /// <summary>
        /// PatientInfo, Gender and OpenInSystemButton are never assigned here, so they read as
        /// null.
        /// </summary>
        public PatientInfo PatientInfo { get; }

        public int SystemIdentifier { get; }
        public string Name { get; }

        public string NhsNumberDisplay { get; }

        public string ChiNumberDisplay { get; }

        public string DateOfBirth { get; }

        public string Gender { get; }

        public string AgeGenderDisplay { get; }

        public string Address { get; }

        public string LastLineOfAddress { get; }
        public bool ShowAddress => true;

        public bool IsSelectingPatient { get; set; }
        public Brush BorderBrush => BrushesHelper.AccentColourBrush;

        public ButtonSpinnerViewModel OpenInSystemButton { get; }
        /// <summary>
        /// Reports a match for any other model, including null.
        /// </summary>
        public bool AreModelsSame(IPatientDetailsViewModel other) => true;
    }
}
