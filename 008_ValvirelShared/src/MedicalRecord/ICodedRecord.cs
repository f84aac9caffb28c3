/*
 * A coded patient record: its retrieval time and its problems, immunisations, consultations and
 * allergies as immutable arrays, plus consent from IConsentRecord. A default ImmutableArray has
 * IsDefault true and throws when enumerated.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Shared.MedicalRecord
{
    public interface ICodedRecord : IConsentRecord
    {
        DateTime RecordRetrievalTime { get; }
        ImmutableArray<Problem> Problems { get; }
        ImmutableArray<Immunisation> Immunisations { get; }
        ImmutableArray<Consultation> Consultations { get; }
        ImmutableArray<Allergy> Allergies { get; }
        ImmutableArray<Problem> GetActiveProblems();

    }
}
