namespace Valvirel.ClinicianMessaging.PublicDto
{
    public enum UseCase
    {
        /// <summary>
        /// Values are implicit from 0, so inserting anywhere but the end shifts every later number.
        /// </summary>
        Referral,
        PatientRecordSummary,
        CpcsReferral,
        Test,
        // keep at end of list to keep enum compatible 
        PharmacyFirst,    
    }
}
