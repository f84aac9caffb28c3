/*
 * Use cases, from referrals and record summaries to launching from messaging.
 */
namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    public enum UseCase
    {
        Referral,
        PatientRecordSummary,
        CpcsReferral,
        Test,
        PharmacyFirst,
        LaunchFromMessaging
    }
}
