/*
 * A condition with a Guid id, a display name and a coded medical term.
 */
using System;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public interface ICondition
    {
        Guid Id { get; }
        string Name { get; }
        MedicalCodeIdentity CodedTerm { get; }
    }
}
