/*
 * Reasons for a delay, implicitly numbered from OutOfHours = 0; with no None member, the default
 * value is OutOfHours.
 */
using System.Collections.Immutable;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public enum DelayReason
    {
        OutOfHours,
        Weekend,
        BankHoliday
    }
}
