/*
 * The three contact fields used for patient advice: the name to address the patient by, an SMS
 * number and an email address.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class PatientAdviceDetails : IPatientDetails
    {
        public PatientAdviceDetails(string callingName, string smsNumber, string emailAddress)
        {
            CallingName = callingName;
            SMSNumber = smsNumber;
            EmailAddress = emailAddress;
        }

        public string CallingName { get; }
        public string SMSNumber { get; }
        public string EmailAddress { get; }
    }
}
