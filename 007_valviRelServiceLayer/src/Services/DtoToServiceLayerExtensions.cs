/*
 * Converts thread-related DTOs into service-layer entities through extension methods named Map.
 * Users and groups without an id map to null, and missing names become empty strings. Patients
 * that are null or whose external identity cannot be mapped all map to one shared
 * unmatched-patient instance. Group types are translated one by one, and any value that is unknown
 * or missing falls back to Team.
 */
namespace valviRel.ServiceLayer.Services
{
    using Entities;
    using Serilog;
    using Shared.Classes;
    using Shared.DTO;
    using Shared.Patient;

    public static class DtoToServiceLayerExtensions
    {
        public static Entities.PatientThreadUser Map(this Shared.DTO.PatientThreadUser user)
        {
            // A user without a ValviRelId cannot be keyed, so it maps to null; missing name or
            // email become empty strings instead.
            if (user?.ValviRelId == null)
                return null;

            return new Entities.PatientThreadUser(user.ValviRelId, user.Name ?? string.Empty, user.Email ?? string.Empty);
        }

        /// <summary>
        /// Uses the same rule as the user mapping: no Id means null. The nullable group type is
        /// resolved through MapGroupType.
        /// </summary>
        public static Entities.PatientThreadUserGroup Map(this Shared.DTO.PatientThreadUserGroup userGroup)
        {
            if (userGroup?.Id == null)
                return null;

            return new Entities.PatientThreadUserGroup(userGroup.Id, userGroup.Name ?? string.Empty, MapGroupType(userGroup.GroupType));
        }

        /// <summary>
        /// The non-nullable type converts implicitly to the nullable parameter of MapGroupType, so
        /// both overloads share one switch.
        /// </summary>
        public static Entities.PatientThreadUserGroup.UserGroupType Map(this Shared.DTO.PatientThreadUserGroup.UserGroupType type)
        {
            return MapGroupType(type);
        }

        /// <summary>
        /// A single instance built from PatientKey.UnmatchedPatientKey is returned for every
        /// patient that cannot be identified. Callers should not expect a separate object per call.
        /// </summary>
        private static readonly PatientThreadPatient _unmatchedPatient = PatientThreadPatient.CreateEmptyFromKey(PatientKey.UnmatchedPatientKey);

        public static PatientThreadPatient Map(this PatientThreadPatientDetails patient)
        {
            if (patient is null)
                return _unmatchedPatient;

            // If the external identity cannot be mapped to a patient id, no key can be built, so
            // the result is the shared unmatched patient.
            var patientIdentity = PatientIdentityMapper.MapToPatientId(patient.PatientExternalIdentity);
            if (patientIdentity is null)
                return _unmatchedPatient;

            var key = PatientKey.Create(patientIdentity, patient.ValviRelId);
            // With demographics the result is a full patient, using the type's default when
            // DemographicsLastRefreshed is null. Without demographics it is an empty patient that
            // still carries the real key.
            var patientDemographicsBasic = PatientThreadService.PatientThreadService.TryGetDemographicsFromServerData(patientIdentity, patient);

            return patientDemographicsBasic is not null ? PatientThreadPatient.CreateFull(key, patient.DemographicsLastRefreshed ?? default, patientDemographicsBasic) : PatientThreadPatient.CreateEmptyFromKey(key);
        }

        /// <summary>
        /// Takes a nullable type. Null, or a value not listed in the switch, logs an error and
        /// returns Team, so for example a null input yields Team. The DTO value PracticeGroup maps
        /// to the entity value PracticeGroupTeams.
        /// </summary>
        private static Entities.PatientThreadUserGroup.UserGroupType MapGroupType(this Shared.DTO.PatientThreadUserGroup.UserGroupType? type)
        {
            if (type.HasValue)
            {
                switch (type.Value)
                {
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.Team:
                        return Entities.PatientThreadUserGroup.UserGroupType.Team;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.FailedDeliveryReceipts:
                        return Entities.PatientThreadUserGroup.UserGroupType.FailedDeliveryReceipts;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.Florey:
                        return Entities.PatientThreadUserGroup.UserGroupType.Florey;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.PatientSingleResponse:
                        return Entities.PatientThreadUserGroup.UserGroupType.PatientSingleResponse;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.ToAssign:
                        return Entities.PatientThreadUserGroup.UserGroupType.ToAssign;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.DefaultRoles:
                        return Entities.PatientThreadUserGroup.UserGroupType.DefaultRoles;
                    case Shared.DTO.PatientThreadUserGroup.UserGroupType.PracticeGroup:
                        return Entities.PatientThreadUserGroup.UserGroupType.PracticeGroupTeams;
                }
            }
            
            Log.Error("Patient Thread: MapGroupType: Unexpected Group Type: {type}", type);
            return Entities.PatientThreadUserGroup.UserGroupType.Team;
        }
    }
}
