/*
 * Builds patient demographics in layers. Identity and name come first, then date of birth, gender
 * and a single address string, then a full form with contact details and registration status.
 * Extension methods turn any basic form into the full form, carrying over contact and registration
 * only when the source already has them.
 */
using System;
using valviRel.Shared.Patient;

namespace valviRel.Shared.MedicalRecord
{

    public class PatientIdentityData : IPatientIdentityData
    {
        public PatientIdentityData(PatientIdentity patientIdentity, NameData patientName)
        {
            PatientIdentity = patientIdentity;
            PatientName = patientName;
        }

        public PatientIdentity PatientIdentity { get; }
        public NameData PatientName { get; }
    }

    public class PatientDemographicsBasic : PatientIdentityData, IPatientDemographicsBasic
    {
        /// <summary>
        /// Server demographics carry no address, so Address is null here, while the suggested-match
        /// variant stores the postcode in Address.
        /// </summary>
        public static PatientDemographicsBasic FromServerDemographics(PatientIdentity patientIdentity, NameData patientName, DateTime? dateOfBirth, Gender gender) => new PatientDemographicsBasic(patientIdentity, patientName, dateOfBirth, gender, null);
        public static PatientDemographicsBasic FromServerSuggestedMatchDemographics(PatientIdentity patientIdentity, NameData patientName, DateTime? dateOfBirth, Gender gender, string postCode) => new PatientDemographicsBasic(patientIdentity, patientName, dateOfBirth, gender, postCode);

        public PatientDemographicsBasic(PatientIdentity patientIdentity, NameData patientName, DateTime? dateOfBirth, Gender gender, string address) : base(patientIdentity, patientName)
        {
            DateOfBirth = dateOfBirth;
            Gender = gender;
            Address = address;
        }

        public DateTime? DateOfBirth { get; }
        public Gender Gender { get; }
        public string Address { get; }
    }

    public class MatchedPatientDemographics : PatientDemographicsBasic
    {
        /// <summary>
        /// The constructor is private, so copying the five basic values from any
        /// IPatientDemographicsBasic here is the only way to create one.
        /// </summary>
        public static MatchedPatientDemographics FromPatientDemographics(IPatientDemographicsBasic patient) => new MatchedPatientDemographics(
            patient.PatientIdentity,
            patient.PatientName,
            patient.DateOfBirth,
            patient.Gender,
            patient.Address);


        private MatchedPatientDemographics(PatientIdentity patientIdentity, NameData patientName, DateTime? dateOfBirth, Gender gender, string address) : base(patientIdentity, patientName, dateOfBirth, gender, address)
        {
        }
    }

    public static class PatientDemographicsExtensions
    {
        /// <summary>
        /// Returns a new PatientDemographics even when basic is already one, keeping the identity
        /// of basic.
        /// </summary>
        public static IPatientDemographics TryUpcastToFullDemographics(this IPatientDemographicsBasic basic) => _ToFull(basic, basic.PatientIdentity);
        /// <summary>
        /// If basic has no identity, the result's identity is null and the passed identity is not
        /// used; otherwise the two are merged by Combine.
        /// </summary>
        public static IPatientDemographics TryUpcastWithCombinedIdentity(this IPatientDemographicsBasic basic, PatientIdentity identity) => _ToFull(basic, basic.PatientIdentity?.Combine(identity));

        /// <summary>
        /// Contact is taken only when basic implements IPatientDemographics, otherwise
        /// ContactDetails.Empty is used. IsRegistered is taken only from
        /// IPatientDemographicsRegistration, otherwise it is null.
        /// </summary>
        static IPatientDemographics _ToFull(IPatientDemographicsBasic basic, PatientIdentity patientIdentity)
            => new PatientDemographics(
                    patientIdentity,
                    basic.PatientName,
                    basic.DateOfBirth,
                    basic.Gender,
                    (basic as IPatientDemographics)?.Contact ?? ContactDetails.Empty,
                    (basic as IPatientDemographicsRegistration)?.IsRegistered);
    }
    
    public class PatientDemographics : PatientIdentityData, IPatientDemographicsRegistration
    {
        public static PatientDemographics FromPatientIdOnly(PatientIdentity patientId) =>  new PatientDemographics(patientId, NameData.Empty, null, Gender.Unknown, ContactDetails.Empty, isRegistered: null);
        /// <summary>
        /// Unlike the upcast extensions, this drops any contact details and registration status the
        /// source has.
        /// </summary>
        public static PatientDemographics FromBasicDemographicsOnly(IPatientDemographicsBasic basic) =>  new PatientDemographics(basic.PatientIdentity, basic.PatientName, basic.DateOfBirth, basic.Gender, ContactDetails.Empty, isRegistered: null);

        public PatientDemographics(PatientIdentity patientIdentity, NameData patientName, DateTime? dateOfBirth, Gender gender, ContactDetails contact, bool? isRegistered) : base(patientIdentity, patientName)
        {
            DateOfBirth = dateOfBirth;
            Gender = gender;
            Contact = contact;
            IsRegistered = isRegistered;
        }

        public DateTime? DateOfBirth { get; }
        public Gender Gender { get; }
        /// <summary>
        /// Contact must not be null here, since this reads Contact.Address; both factories pass
        /// ContactDetails.Empty.
        /// </summary>
        string IPatientDemographicsBasic.Address => Contact.Address;
        public ContactDetails Contact { get; }

        public bool? IsRegistered { get; }
    }
}
