/*
 * Holds a computer location and a telephone extension as read-only strings, set once at
 * construction with no null checks.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class MachineDetails
    {
        public MachineDetails(string computerLocation, string telephoneExtension)
        {
            ComputerLocation = computerLocation;
            TelephoneExtension = telephoneExtension;
        }
        public string ComputerLocation { get; }
        public string TelephoneExtension { get; }
    }
}
