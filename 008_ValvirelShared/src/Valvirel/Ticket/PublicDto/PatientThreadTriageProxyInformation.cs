/*
 * Contact details for a proxy acting for the patient, plus the patient's own preferred phone
 * number.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTriageProxyInformation
    {
        public string ProxyFirstName { get; set; }
        public string ProxyLastName { get; set; }
        public string ProxyPhoneNumber { get; set; }
        public string ProxyRelationshipToPatient { get; set; }
        public string PatientPreferredPhoneNumber { get; set; }
    }
}
