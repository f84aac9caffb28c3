/*
 * One issue of a medication, with optional print and dispense dates, exposed as a medical record
 * item through its issued Medication.
 */
using System;
using System.Diagnostics;

namespace valviRel.Shared.MedicalRecord
{
    [DebuggerDisplay("{DebugDisplay}")]
    public class Issue : IMedicalRecordItem
    {
        public Issue(Medication issuedItem, DateTime? printDate, DateTime? dispenseDate)
        {
            IssuedItem = issuedItem;
            PrintDate = printDate;
            DispenseDate = dispenseDate;
        }

        public Medication IssuedItem { get; }
        public DateTime? PrintDate { get; }
        public DateTime? DispenseDate { get; }
        CodedTerm IMedicalRecordItem.CodedTerm => IssuedItem.CodedItem;
        /// <summary>
        /// The record-item date is the medication's Date, not PrintDate or DispenseDate. These
        /// explicit members throw if IssuedItem is null.
        /// </summary>
        DateTime? IMedicalRecordItem.EventDate => IssuedItem.Date;
        MedicalRecordTtemType IMedicalRecordItem.ItemType => MedicalRecordTtemType.Issue;

        public string DebugDisplay => $"{IssuedItem.Date:yyyy-MM-dd HH:mm} - {IssuedItem.CodedItem?.DebugDisplay}";
    }
}
