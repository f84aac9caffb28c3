/*
 * Builds analytics identifiers by joining the ids and the creation date (formatted by
 * ToIsoExtendedDate) with underscores and passing the string to HashingHelpers.HashString.
 */
namespace Valvirel.Library.Extensions
{
    public class AnalyticsIdentifiersHelpers
    {
        public static string PatientIdentifierForOrganisation(int patientId, DateTimeOffset patientCreatedDate, int organisationId) 
            => HashingHelpers.HashString($"{patientId}_{patientCreatedDate.ToIsoExtendedDate()}_{organisationId}");
        
        /// <summary>
        /// Same key as PatientIdentifierForOrganisation with the enrolment id appended, so the
        /// hashed input always differs from the patient one.
        /// </summary>
        public static string EnrolmentIdentifier(int patientId, DateTimeOffset patientCreatedDate, int organisationId, int enrolmentId)
            => HashingHelpers.HashString($"{patientId}_{patientCreatedDate.ToIsoExtendedDate()}_{organisationId}_{enrolmentId}");
        
        public static string OrganisationIdentifier(int organisationId, DateTimeOffset organisationCreatedDate)
            => HashingHelpers.HashString($"{organisationId}_{organisationCreatedDate.ToIsoExtendedDate()}");
    }
}
