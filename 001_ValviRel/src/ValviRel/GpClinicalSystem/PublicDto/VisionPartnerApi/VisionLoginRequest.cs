/*
 * Login request where NationalCode must be set at creation; DeviceId and VisionRegion are
 * optional.
 */
namespace valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi
{
    public class VisionLoginRequest
    {
        public string DeviceId { get; set; }
        public required string NationalCode { get; set; }
        public string VisionRegion { get; set; }
    }
}
