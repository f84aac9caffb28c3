using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// Maps the ALTATEC record documents onto the record model. A document without a usable
    /// patient id maps to null.
    /// </summary>
    public static class MedicalRecordMapper
    {
        public static MedicalRecord GetMedicalRecord(MedicalRecordType record, IDrugProvider drugProvider, int? cdb, PatientIdentity patientIdentity = null)
        {
            if (record?.Registration == null) return null;
            var demographics = BuildPatientDemographics(record.Registration, record.RegistrationStatus?.CurrentStatus, cdb, patientIdentity);
            if (demographics == null) return null;

            var people = (record.PeopleList ?? Array.Empty<PersonType>()).Where(x => x?.RefID != null).ToImmutableDictionary(x => x.RefID, x => x);
            var consultations = (record.ConsultationList ?? Array.Empty<ConsultationType>())
                .WhereNotNull()
                .Select(x => _MapConsultation(x, people))
                .ToImmutableArray();

            return new MedicalRecord(
                DateTime.Now,
                demographics,
                new PatientRegistration(demographics.IsRegistered, isDead: null),
                consultations,
                ImmutableArray<Medication>.Empty,
                ImmutableArray<Problem>.Empty,
                ImmutableArray<Allergy>.Empty,
                ImmutableArray<Issue>.Empty,
                ImmutableArray<FamilyHistory>.Empty,
                ImmutableArray<Immunisation>.Empty,
                ImmutableArray<Investigation>.Empty,
                CommunicationConsent.LoadSuccess(ImmutableArray<ConsentMedicalCode>.Empty),
                CommunicationConsent.LoadSuccess(ImmutableArray<ConsentMedicalCode>.Empty),
                null,
                null);
        }

        public static PatientDemographics BuildPatientDemographics(RegistrationType registration, string currentStatus, int? cdb, PatientIdentity patientIdentity) =>
            registration == null ? null : _Build(registration.DBID, registration.NhsNumber, null, registration.FirstNames, registration.FamilyName, registration.CallingName, null, null, currentStatus, cdb, patientIdentity);

        public static PatientDemographics BuildPatientDemographics(PatientMatchesPatient patient, string currentStatus, int? cdb, PatientIdentity patientIdentity) =>
            patient == null ? null : _Build(patient.DBID, patient.NhsNumber, patient.Title, patient.FirstNames, patient.FamilyName, patient.CallingName, patient.DateOfBirth, patient.Sex, currentStatus, cdb, patientIdentity);

        private static PatientDemographics _Build(string dbid, string nhsNumber, string title, string firstNames, string familyName, string callingName, string dateOfBirth, string sex, string currentStatus, int? cdb, PatientIdentity patientIdentity)
        {
            var identity = patientIdentity ?? PatientIdentity.TryCreateFromSetIdentities(
                AltatecId.CreateIfSetOrNull(cdb, dbid.TryParseInt()),
                NhsNumber.CreateIfSetOrNull(nhsNumber));
            if (identity == null) return null;

            return new PatientDemographics(
                identity,
                NameData.CreateFromPrincipalSystem(title, firstNames, familyName, callingName),
                dateOfBirth.TryParseUKDate(),
                _GetGender(sex),
                ContactDetails.Empty,
                currentStatus.IsNullEmptyOrWhiteSpace() ? null : currentStatus.Trim().Equals("Registered", StringComparison.OrdinalIgnoreCase));
        }

        private static Gender _GetGender(string sex)
        {
            switch (sex?.Trim().ToUpperInvariant())
            {
                case "MALE":
                case "M":
                    return Gender.Male;
                case "FEMALE":
                case "F":
                    return Gender.Female;
                default:
                    return Gender.Unknown;
            }
        }

        private static Consultation _MapConsultation(ConsultationType consultation, ImmutableDictionary<string, PersonType> people)
        {
            var date = consultation.AssignedDate.TryParseUKDateOptionalTime();
            var author = consultation.UserID?.RefID != null && people.TryGetValue(consultation.UserID.RefID, out var person)
                ? new[] { person.Title, person.FirstNames, person.LastName }.Where(x => !x.IsNullEmptyOrWhiteSpace()).ToSeperatedString(" ")
                : null;
            var items = (consultation.ElementList ?? Array.Empty<ElementListTypeConsultationElement>())
                .Select(x => x?.Item as EventType)
                .WhereNotNull()
                .Select(x => ConsultationItemHelper.CreateNone(
                    x.DescriptiveText ?? x.DisplayTerm,
                    x.Code?.Value == null ? null : CodedTerm.Single(new MedicalCode(x.Code.Value, x.Code.Scheme == StringCodeTypeScheme.SNOMED ? Scheme.SNOMED : Scheme.READV2, x.Code.Term ?? x.DisplayTerm)),
                    null,
                    x.AssignedDate.TryParseUKDateOptionalTime() ?? date))
                .ToImmutableArray();
            return new Consultation(Guid.TryParse(consultation.GUID, out var id) ? id : Guid.NewGuid(), date, null, author, items);
        }
    }
}
