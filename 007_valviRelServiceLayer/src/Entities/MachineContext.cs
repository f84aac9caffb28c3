using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The machine a user is connected from, as its hub status reports it.</summary>
    public sealed record MachineContext(string MachineIdentifier, string ComputerName, string ComputerLocation, string TelephoneExtension)
    {
        /// <summary>
        /// Location and extension where set, else the computer name; null when none is known.
        /// </summary>
        public string ToDisplay()
        {
            var parts = new[] { ComputerLocation, string.IsNullOrWhiteSpace(TelephoneExtension) ? null : $"ext. {TelephoneExtension}" }
                .Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            if (parts.Length > 0) return string.Join(", ", parts);
            return string.IsNullOrWhiteSpace(ComputerName) ? null : ComputerName;
        }
    }
}
