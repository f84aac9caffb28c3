/*
 * Groups a patient's info with mobile and home numbers exactly as passed in, without checks or
 * formatting.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class PatientVoipDetails
    {
        public PatientVoipDetails(PatientInfo patient, string mobileNumber, string homeNumber)
        {
            Patient = patient;
            MobileNumber = mobileNumber;
            HomeNumber = homeNumber;
        }

        public PatientInfo Patient { get; }
        public string MobileNumber { get; }
        public string HomeNumber { get; }
    }
}
