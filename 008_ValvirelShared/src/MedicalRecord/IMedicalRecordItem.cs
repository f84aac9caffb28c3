/*
 * Base shape of a record item: its coded term, an optional event date and its
 * MedicalRecordTtemType.
 */
using System;

namespace valviRel.Shared.MedicalRecord
{
    public interface IMedicalRecordItem
    {
        CodedTerm CodedTerm { get; }
        DateTime? EventDate { get; }
        MedicalRecordTtemType ItemType { get; }
    }
}
