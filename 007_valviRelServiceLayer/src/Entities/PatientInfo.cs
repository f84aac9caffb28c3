/*
 * Patient identity, name parts, gender, date-of-birth data and address, with helpers that derive
 * short display strings from them. Gender is stored both as the enum value and as its ToString
 * text.
 */
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientInfo
    {
        public PatientInfo(PatientIdentity patientIdentity, string title, string firstNames, string surname, string fullName, string callingName, Gender gender, DateOfBirthData dateOfBirthData, string address)
        {
            PatientIdentity = patientIdentity;
            Title = title;
            FirstNames = firstNames;
            Surname = surname;
            FullName = fullName;
            CallingName = callingName;
            MedicalRecordGender = gender;
            Gender = gender.ToString();
            DateOfBirthData = dateOfBirthData;
            Address = address;
        }

        public PatientIdentity PatientIdentity { get; }
        public string Title { get; }
        public string FirstNames { get; }
        public string Surname { get; }
        public string FullName { get; }
        public string CallingName { get; }
        /// <summary>
        /// A null CallingName or Surname prints as empty, which leaves a stray leading or trailing
        /// space.
        /// </summary>
        public string DisplayName => $"{CallingName} {Surname}";
        public string Gender { get; }
        public Gender MedicalRecordGender { get; }
        public string GenderDisplay()
        {
            switch (MedicalRecordGender)
            {
                case valviRel.Shared.MedicalRecord.Gender.Female:
                    return "F";
                case valviRel.Shared.MedicalRecord.Gender.Male:
                    return "M";
                default:
                    // Any gender other than Female or Male gives null, and GetAgeGenderDisplay
                    // treats that as having no gender.
                    return null;
            }
        }
        
        public DateOfBirthData DateOfBirthData { get; }
        public string AgeDisplay => DateOfBirthData.AgeDisplay;
        public string Address { get; }

        public string GetPatientThreadInitials()
        {
            var first = FirstNames?.FirstOrDefaultStruct();
            var last = Surname?.FirstOrDefaultStruct();
            // Each part is null when its string is null, through ?., or when FirstOrDefaultStruct
            // yields no value. Null is returned only when both parts are missing, and a missing
            // part prints as nothing in the result.
            if (!first.HasValue && !last.HasValue)
            {
                return null;
            }

            return $"{first}{last}";
        }

        public string GetAgeGenderDisplay()
        {
            // Age counts as missing when it equals the text that DateOfBirthData.Unknown sets.
            var ageAvailable = AgeDisplay != DateOfBirthData.UnknownDisplay;
            var age = ageAvailable ? AgeDisplay : null;
            var gender = GenderDisplay();
            // The comma appears only when both parts are present: age a with gender "F" gives "(a,
            // F)", a missing age gives "(F)", and both missing gives null.
            var comma = age != null && gender != null ? ", " : null;
            
            if (age == null && gender == null)
            {
                return null;
            }

            return $"({age}{comma}{gender})";
        }
    }
}
