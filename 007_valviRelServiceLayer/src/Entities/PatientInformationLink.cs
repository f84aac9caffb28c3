/*
 * A named link, which the debugger shows as "Name - (Url)" through DebugDisplay.
 */
using System.Diagnostics;

namespace valviRel.ServiceLayer.Entities
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class PatientInformationLink
    {
        public string DebugDisplay => $"{Name} - ({Url})";

        public PatientInformationLink(string name, string url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; }
        public string Url { get; }
    }
}
