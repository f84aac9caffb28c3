/*
 * Holds a clinician's immutable preferences. Default turns desktop video consults off and leaves
 * the mobile number null, hence the nullable property.
 */
namespace valviRel.Domain
{
    public class ClinicianPreferences
    {
        public static ClinicianPreferences Default { get; } = new ClinicianPreferences(false, null);
        public ClinicianPreferences(bool useDesktopVideoConsult, string defaultClinicianMobileNumber)
        {
            UseDesktopVideoConsult = useDesktopVideoConsult;
            DefaultClinicianMobileNumber = defaultClinicianMobileNumber;
        }

        public bool UseDesktopVideoConsult { get; }
        public string? DefaultClinicianMobileNumber { get; }
    }
}
