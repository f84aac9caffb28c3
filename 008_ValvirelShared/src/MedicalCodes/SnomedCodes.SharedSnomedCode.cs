/*
 * Holds one SNOMED code as a concept ID, a term, a description ID, a hierarchy and a deprecation
 * flag, each exposed through a get-only property.
 */
namespace valviRel.Shared.MedicalCodes
{
    public static partial class SnomedCodes
    {
        public class SharedSnomedCode
        {
            /// <summary>
            /// Every argument is stored exactly as passed. Nothing checks for null or empty
            /// strings, or whether the term belongs to the concept.
            /// </summary>
            public SharedSnomedCode(
                string conceptId,
                string term,
                string descriptionId,
                Hierarchy hierarchy,
                bool isDeprecated)
            {
                ConceptId = conceptId;
                Term = term;
                DescriptionId = descriptionId;
                Hierarchy = hierarchy;
                IsDeprecated = isDeprecated;
            }

            public string ConceptId { get; }
            public string Term { get; }
            public string DescriptionId { get; }
            public Hierarchy Hierarchy { get; }
            public bool IsDeprecated { get; }
        }
    }
}
