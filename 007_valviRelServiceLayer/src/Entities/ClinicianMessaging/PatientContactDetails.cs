namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// The patient's phone number and address, merged into clinician email templates.
    /// </summary>
    public class PatientContactDetails
    {
        public PatientContactDetails(string phoneNumber, string address)
        {
            PhoneNumber = phoneNumber;
            Address = address;
        }

        public string PhoneNumber { get; }
        public string Address { get; }
    }
}
