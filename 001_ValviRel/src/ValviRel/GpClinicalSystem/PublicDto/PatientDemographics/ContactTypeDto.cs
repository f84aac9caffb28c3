/*
 * Lists a patient's contact channels: three telephone kinds, email, or None.
 */
namespace valviRel.GpClinicalSystem.PublicDto.PatientDemographics
{
    public enum ContactTypeDto
    {
        None,
        MobileTelephone,
        HomeTelephone,
        WorkTelephone,
        Email

    }
}
