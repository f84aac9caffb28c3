using System;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Marks a member kept only for older clients, with the reason and until when it is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LegacyAttribute : Attribute
    {
        public LegacyAttribute(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
        public string DateMadeLegacy { get; set; }
        public string UsedByClientsUpToVersion { get; set; }
    }
}
