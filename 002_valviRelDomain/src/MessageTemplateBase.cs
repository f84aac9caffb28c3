/*
 * Base for every message template kind. It builds a log-friendly description from the subclass's
 * type label, its title and its medical codes. Subclasses supply Title, Codes and TypeDescription,
 * and no patient details go into the text.
 */
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public abstract class MessageTemplateBase
    {
        public abstract string Title { get; }
        public abstract ImmutableArray<MedicalCodeIdentity> Codes { get; }
        protected abstract string TypeDescription { get; }

        public string GetSafeDescriptionWithoutSensitiveData()
        {
            string description = TypeDescription + " Template - " + Title;

            // Codes are appended only when present, each as code and scheme, for example "Florey
            // Template - Title - A1 (X), B2 (Y)".
            if (Codes.Length > 0)
            {
                string codeString = Codes.Select(c => $"{c.Code} ({c.CodeScheme})").ToCommaSeperated();
                description += " - " + codeString;
            }

            return description;
        }
    }
}
