/*
 * Holds a description, a medical code and a related full code set. The full set is internal, so
 * only this assembly can read it. Every value is fixed at construction.
 */
using System.Collections.Immutable;

// ReSharper disable once CheckNamespace
namespace valviRel.ServiceLayer.Entities
{
    public class CodedInformation
    {
        public CodedInformation(string description, MedicalCode code, ImmutableArray<MedicalCode> completeCodeSet)
        {
            this.Description = description;
            this.Code = code;
            this.CompleteCodeSet = completeCodeSet;
        }

        public string Description { get;  }
        public MedicalCode Code { get;  }
        internal ImmutableArray<MedicalCode> CompleteCodeSet { get;  }
    }
}
